using System.Windows.Forms;
using System.ComponentModel;
using RenreVia.UI.Controls;

namespace RenreVia.UI {
    partial class WPFPrecacheWindow {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.wpfHost = new WPFHostControl();
            this.SuspendLayout();
            // 
            // wpfHost
            // 
            this.wpfHost.Dock = DockStyle.Fill;
            this.wpfHost.Location = new System.Drawing.Point(0, 0);
            this.wpfHost.Name = "wpfHost";
            this.wpfHost.Size = new System.Drawing.Size(284, 261);
            this.wpfHost.TabIndex = 0;
            // 
            // WPFPrecacheWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 261);
            this.ControlBox = false;
            this.Controls.Add(this.wpfHost);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "WPFPrecacheWindow";
            this.Opacity = 0;
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.Text = "WPFPrecacheWindow";
            this.ResumeLayout(false);

        }
        #endregion

        private WPFHostControl wpfHost;
    }
}
