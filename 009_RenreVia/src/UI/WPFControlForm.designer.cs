using System.Drawing;
using RenreVia.Base;
using RenreVia.Models;

namespace RenreVia.UI
{
   partial class WPFControlForm
   {
      /// <summary>
      /// Required designer variable.
      /// </summary>
      private System.ComponentModel.IContainer components = null;

      /// <summary>
      /// Clean up any resources being used.
      /// </summary>
      /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
      protected override void Dispose(bool disposing)
      {
         if (disposing && (components != null))
         {
            components.Dispose();
         }
         base.Dispose(disposing);
      }

      #region Windows Form Designer generated code

      /// <summary>
      /// Required method for Designer support - do not modify
      /// the contents of this method with the code editor.
      /// </summary>
      private void InitializeComponent()
      {
         this.wpfHostControl1 = new WPFHostControl();
         this.SuspendLayout();
         // 
         // wpfHostControl1
         // 
         this.wpfHostControl1.Dock = System.Windows.Forms.DockStyle.Fill;
         this.wpfHostControl1.Location = new System.Drawing.Point(0, 0);
         this.wpfHostControl1.Name = "wpfHostControl1";
         this.wpfHostControl1.Size = new System.Drawing.Size(276, 460);
         this.wpfHostControl1.TabIndex = 0;
         // 
         // WPFControlForm
         // 
         this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.ClientSize = new System.Drawing.Size(276, 460);
         this.ControlBox = false;
         this.Controls.Add(this.wpfHostControl1);
         this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.MaximizeBox = false;
         this.MinimizeBox = false;
         this.Name = "WPFControlForm";
         this.ShowIcon = false;
         this.ShowInTaskbar = false;
         this.Text = "Camera Control Panel";
         this.ResumeLayout(false);

      }

      #endregion

      private WPFHostControl wpfHostControl1;
   }
}
