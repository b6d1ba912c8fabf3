/*
 * Shows four numeric spinners and copies their values into a ColourAlignFilter, which the
 * Transform property exposes as a frame transform. Any spinner change calls UpdateTransform, which
 * rewrites all four red and blue X/Y offsets together. The control creates the filter and disposes
 * it with itself.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace RenreVia.FrameTransforms
{
    public class ColourAlignControl : UserControl
    {
        private readonly ColourAlignFilter _transform;
        private IContainer components;
        private GroupBox groupBox1;
        private Label label2;
        private NumericUpDown numericUpDownRedY;
        private Label label1;
        private NumericUpDown numericUpDownRedX;
        private GroupBox groupBox2;
        private Label label3;
        private NumericUpDown numericUpDownBlueY;
        private Label label4;
        private NumericUpDown numericUpDownBlueX;

        public ColourAlignControl()
        {
            _transform = new ColourAlignFilter();
            InitializeComponent();
        }
        public Base.Interfaces.IFrameTransform Transform
        {
            get
            {
                return _transform;
            }
        }
        private void numericUpDownRedX_ValueChanged(object sender, EventArgs e)
        {
            UpdateTransform();
        }
        /// <summary>
        /// Rereads every spinner rather than only the changed one, so the four handlers can share
        /// it. Decimal values are cast to int.
        /// </summary>
        private void UpdateTransform()
        {
            _transform.RedXOffset = (int)numericUpDownRedX.Value;
            _transform.RedYOffset = (int)numericUpDownRedY.Value;
            _transform.BlueXOffset = (int)numericUpDownBlueX.Value;
            _transform.BlueYOffset = (int)numericUpDownBlueY.Value;
        }

        private void numericUpDownRedY_ValueChanged(object sender, EventArgs e)
        {
            UpdateTransform();
        }

        private void numericUpDownBlueX_ValueChanged(object sender, EventArgs e)
        {
            UpdateTransform();
        }

        private void numericUpDownBlueY_ValueChanged(object sender, EventArgs e)
        {
            UpdateTransform();
        }

        /// <summary>
        /// Only disposes the filter and designer components when disposing is true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                if (_transform != null)
                {
                    _transform.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Each spinner's range is -20 to 20. In the decimal bits array, int.MinValue as the fourth
        /// element sets the sign bit, giving -20.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ColourAlignControl));
            this.groupBox1 = new GroupBox();
            this.label2 = new Label();
            this.numericUpDownRedY = new NumericUpDown();
            this.label1 = new Label();
            this.numericUpDownRedX = new NumericUpDown();
            this.groupBox2 = new GroupBox();
            this.label3 = new Label();
            this.numericUpDownBlueY = new NumericUpDown();
            this.label4 = new Label();
            this.numericUpDownBlueX = new NumericUpDown();
            this.groupBox1.SuspendLayout();
            ((ISupportInitialize)(this.numericUpDownRedY)).BeginInit();
            ((ISupportInitialize)(this.numericUpDownRedX)).BeginInit();
            this.groupBox2.SuspendLayout();
            ((ISupportInitialize)(this.numericUpDownBlueY)).BeginInit();
            ((ISupportInitialize)(this.numericUpDownBlueX)).BeginInit();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.numericUpDownRedY);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.numericUpDownRedX);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // numericUpDownRedY
            // 
            resources.ApplyResources(this.numericUpDownRedY, "numericUpDownRedY");
            this.numericUpDownRedY.Maximum = new decimal(new int[] { 20, 0, 0, 0 });
            this.numericUpDownRedY.Minimum = new decimal(new int[] { 20, 0, 0, int.MinValue });
            this.numericUpDownRedY.Name = "numericUpDownRedY";
            this.numericUpDownRedY.ValueChanged += new EventHandler(this.numericUpDownRedY_ValueChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // numericUpDownRedX
            // 
            resources.ApplyResources(this.numericUpDownRedX, "numericUpDownRedX");
            this.numericUpDownRedX.Maximum = new decimal(new int[] { 20, 0, 0, 0 });
            this.numericUpDownRedX.Minimum = new decimal(new int[] { 20, 0, 0, int.MinValue });
            this.numericUpDownRedX.Name = "numericUpDownRedX";
            this.numericUpDownRedX.ValueChanged += new EventHandler(this.numericUpDownRedX_ValueChanged);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.label3);
            this.groupBox2.Controls.Add(this.numericUpDownBlueY);
            this.groupBox2.Controls.Add(this.label4);
            this.groupBox2.Controls.Add(this.numericUpDownBlueX);
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // numericUpDownBlueY
            // 
            resources.ApplyResources(this.numericUpDownBlueY, "numericUpDownBlueY");
            this.numericUpDownBlueY.Maximum = new decimal(new int[] { 20, 0, 0, 0 });
            this.numericUpDownBlueY.Minimum = new decimal(new int[] { 20, 0, 0, int.MinValue });
            this.numericUpDownBlueY.Name = "numericUpDownBlueY";
            this.numericUpDownBlueY.ValueChanged += new EventHandler(this.numericUpDownBlueY_ValueChanged);
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // numericUpDownBlueX
            // 
            resources.ApplyResources(this.numericUpDownBlueX, "numericUpDownBlueX");
            this.numericUpDownBlueX.Maximum = new decimal(new int[] { 20, 0, 0, 0 });
            this.numericUpDownBlueX.Minimum = new decimal(new int[] { 20, 0, 0, int.MinValue });
            this.numericUpDownBlueX.Name = "numericUpDownBlueX";
            this.numericUpDownBlueX.ValueChanged += new EventHandler(this.numericUpDownBlueX_ValueChanged);
            // 
            // ColourAlignControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Name = "ColourAlignForm";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((ISupportInitialize)(this.numericUpDownRedY)).EndInit();
            ((ISupportInitialize)(this.numericUpDownRedX)).EndInit();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            ((ISupportInitialize)(this.numericUpDownBlueY)).EndInit();
            ((ISupportInitialize)(this.numericUpDownBlueX)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
