#region Using directives

using System;
using System.Windows.Forms;
using RenreVia.Base.Interfaces;

#endregion

namespace RenreVia.LXControl.Parallel
{
    public class ParallelLXConfigControl : Form
    {
        private readonly ParallelLXConfig _config;
        private readonly ParallelLXConfig _copyConfig;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox comboBoxExposureBit;
        private System.Windows.Forms.CheckBox checkBoxInvertExposure;
        private System.Windows.Forms.CheckBox checkBoxInvertAmpOff;
        private System.Windows.Forms.ComboBox comboBoxAmpBit;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.CheckBox checkBoxInvertLXControl;
        private System.Windows.Forms.ComboBox comboBoxLXBit;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.ToolTip toolTip1;

        /// <summary>
        /// Initializes a new instance of the <see cref="ParallelLXConfigControl"/> class.
        /// </summary>
        /// <param name="config">The config object that will be used to initialise settings on this dialog.</param>
        public ParallelLXConfigControl(ParallelLXConfig config)
        {
            _config = config;
            _copyConfig = (ParallelLXConfig)config.Clone(); // work on a copy so we don't change underlying values if cancelled

            InitializeComponent();

            foreach (DataBits item in Enum.GetValues(typeof(DataBits)))
            {
                comboBoxExposureBit.Items.Add(item.ToString());
                comboBoxAmpBit.Items.Add(item.ToString());
                comboBoxLXBit.Items.Add(item.ToString());
            }

            checkBoxInvertAmpOff.Checked = _copyConfig.InvertAmpControl;
            checkBoxInvertExposure.Checked = _copyConfig.InvertExposureControl;
            checkBoxInvertLXControl.Checked = _copyConfig.InvertShutterControl;
            SetDefaultItem(comboBoxExposureBit, _copyConfig.ExposureControlBit.ToString());
            SetDefaultItem(comboBoxAmpBit, _copyConfig.AmpControlBit.ToString());
            SetDefaultItem(comboBoxLXBit, _copyConfig.ShutterControlBit.ToString());
            SetOKButtonState();
        }

        private static void SetDefaultItem(ComboBox comboBox, string item)
        {
            foreach (var dropDownItem in comboBox.Items)
            {
                string dropDownItemText = (string)dropDownItem;
                if (item == dropDownItemText)
                    comboBox.SelectedItem = dropDownItemText;
            }
        }

        private void SetOKButtonState()
        {
            buttonOK.Enabled = _copyConfig.ExposureControlBit != DataBits.None;
        }

        private void comboBoxExposureBit_SelectedIndexChanged(object sender, EventArgs e)
        {
            _copyConfig.ExposureControlBit = (DataBits)Enum.Parse(typeof(DataBits), (String)comboBoxExposureBit.SelectedItem);
            SetOKButtonState();
        }

        private void comboBoxAmpBit_SelectedIndexChanged(object sender, EventArgs e)
        {
            _copyConfig.AmpControlBit = (DataBits)Enum.Parse(typeof(DataBits), (String)comboBoxAmpBit.SelectedItem);
        }

        private void comboBoxLXBit_SelectedIndexChanged(object sender, EventArgs e)
        {
            _copyConfig.ShutterControlBit = (DataBits)Enum.Parse(typeof(DataBits), (String)comboBoxLXBit.SelectedItem);
        }

        private void checkBoxInvertExposure_CheckedChanged(object sender, EventArgs e)
        {
            _copyConfig.InvertExposureControl = checkBoxInvertExposure.Checked;
        }

        private void checkBoxInvertAmpOff_CheckedChanged(object sender, EventArgs e)
        {
            _copyConfig.InvertAmpControl = checkBoxInvertAmpOff.Checked;
        }

        private void checkBoxInvertLXControl_CheckedChanged(object sender, EventArgs e)
        {
            _copyConfig.InvertShutterControl = checkBoxInvertLXControl.Checked;
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            _config.ApplyConfig(_copyConfig);
            Close();
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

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

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ParallelLXConfigControl));
            this.label2 = new System.Windows.Forms.Label();
            this.comboBoxExposureBit = new System.Windows.Forms.ComboBox();
            this.checkBoxInvertExposure = new System.Windows.Forms.CheckBox();
            this.checkBoxInvertAmpOff = new System.Windows.Forms.CheckBox();
            this.comboBoxAmpBit = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.checkBoxInvertLXControl = new System.Windows.Forms.CheckBox();
            this.comboBoxLXBit = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonOK = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // comboBoxExposureBit
            // 
            this.comboBoxExposureBit.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxExposureBit.FormattingEnabled = true;
            resources.ApplyResources(this.comboBoxExposureBit, "comboBoxExposureBit");
            this.comboBoxExposureBit.Name = "comboBoxExposureBit";
            this.toolTip1.SetToolTip(this.comboBoxExposureBit, resources.GetString("comboBoxExposureBit.ToolTip"));
            this.comboBoxExposureBit.SelectedIndexChanged += new System.EventHandler(this.comboBoxExposureBit_SelectedIndexChanged);
            // 
            // checkBoxInvertExposure
            // 
            resources.ApplyResources(this.checkBoxInvertExposure, "checkBoxInvertExposure");
            this.checkBoxInvertExposure.Name = "checkBoxInvertExposure";
            this.checkBoxInvertExposure.UseVisualStyleBackColor = true;
            this.checkBoxInvertExposure.CheckedChanged += new System.EventHandler(this.checkBoxInvertExposure_CheckedChanged);
            // 
            // checkBoxInvertAmpOff
            // 
            resources.ApplyResources(this.checkBoxInvertAmpOff, "checkBoxInvertAmpOff");
            this.checkBoxInvertAmpOff.Name = "checkBoxInvertAmpOff";
            this.checkBoxInvertAmpOff.UseVisualStyleBackColor = true;
            this.checkBoxInvertAmpOff.CheckedChanged += new System.EventHandler(this.checkBoxInvertAmpOff_CheckedChanged);
            // 
            // comboBoxAmpBit
            // 
            this.comboBoxAmpBit.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxAmpBit.FormattingEnabled = true;
            resources.ApplyResources(this.comboBoxAmpBit, "comboBoxAmpBit");
            this.comboBoxAmpBit.Name = "comboBoxAmpBit";
            this.toolTip1.SetToolTip(this.comboBoxAmpBit, resources.GetString("comboBoxAmpBit.ToolTip"));
            this.comboBoxAmpBit.SelectedIndexChanged += new System.EventHandler(this.comboBoxAmpBit_SelectedIndexChanged);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // checkBoxInvertLXControl
            // 
            resources.ApplyResources(this.checkBoxInvertLXControl, "checkBoxInvertLXControl");
            this.checkBoxInvertLXControl.Name = "checkBoxInvertLXControl";
            this.checkBoxInvertLXControl.UseVisualStyleBackColor = true;
            this.checkBoxInvertLXControl.CheckedChanged += new System.EventHandler(this.checkBoxInvertLXControl_CheckedChanged);
            // 
            // comboBoxLXBit
            // 
            this.comboBoxLXBit.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxLXBit.FormattingEnabled = true;
            resources.ApplyResources(this.comboBoxLXBit, "comboBoxLXBit");
            this.comboBoxLXBit.Name = "comboBoxLXBit";
            this.toolTip1.SetToolTip(this.comboBoxLXBit, resources.GetString("comboBoxLXBit.ToolTip"));
            this.comboBoxLXBit.SelectedIndexChanged += new System.EventHandler(this.comboBoxLXBit_SelectedIndexChanged);
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // buttonCancel
            // 
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // buttonOK
            // 
            resources.ApplyResources(this.buttonOK, "buttonOK");
            this.buttonOK.Name = "buttonOK";
            this.toolTip1.SetToolTip(this.buttonOK, resources.GetString("buttonOK.ToolTip"));
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // ParallelLXConfigControl
            // 
            this.AcceptButton = this.buttonOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.checkBoxInvertLXControl);
            this.Controls.Add(this.comboBoxLXBit);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.checkBoxInvertAmpOff);
            this.Controls.Add(this.comboBoxAmpBit);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.checkBoxInvertExposure);
            this.Controls.Add(this.comboBoxExposureBit);
            this.Controls.Add(this.label2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ParallelLXConfigControl";
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
