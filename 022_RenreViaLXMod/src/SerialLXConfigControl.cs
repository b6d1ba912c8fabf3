/*
 * Provides a modal dialog for editing a serial line control configuration without touching the
 * caller's object until the user confirms. The constructor clones the passed configuration. It
 * fills the port list with the system's serial port names plus an "Auto USB" entry, fills the
 * three line lists with every SerialLine name, and then selects the stored values. Each control
 * handler writes its new value into the clone. The port and exposure handlers also re-check
 * whether OK may be pressed. Only OK pushes the clone into the original through ApplyConfig;
 * Cancel discards it.
 */
using System;
using System.ComponentModel;
using System.IO.Ports;
using System.Windows.Forms;

namespace RenreVia.LXMod
{
	public class SerialLXConfigControl: Form
    {
        private readonly SerialLXConfig _config;
        /// <summary>
        /// Working copy that every control edits; the caller's object is changed only when OK is
        /// pressed.
        /// </summary>
        private readonly SerialLXConfig _copyConfig;
        private IContainer components;
        private Label label1;
        private ComboBox comboBoxCOMPort;
        private Label label2;
        private ComboBox comboBoxExposureLine;
        private CheckBox checkBoxInvertExposure;
        private CheckBox checkBoxInvertAmpOff;
        private ComboBox comboBoxAmpLine;
        private Label label3;
        private CheckBox checkBoxInvertLXControl;
        private ComboBox comboBoxLXLine;
        private Label label4;
        private Button buttonCancel;
        private Button buttonOK;
        private ToolTip toolTip1;

        public SerialLXConfigControl(SerialLXConfig config)
        {
            _config = config;
            _copyConfig = (SerialLXConfig)config.Clone();
            // Must come before filling the lists, since the controls and their event wiring are
            // created here.
            InitializeComponent();

            // List serial ports
            foreach (string COMPortName in SerialPort.GetPortNames())
            {
                comboBoxCOMPort.Items.Add(COMPortName);
            }

            // Special case for Auto
            comboBoxCOMPort.Items.Add("Auto USB");


            // List possible values of lines for control
            foreach (SerialLine line in Enum.GetValues(typeof(SerialLine)))
            {
                // Items are the enum names, so the selection handlers can turn them back into
                // SerialLine values with Enum.Parse.
                comboBoxExposureLine.Items.Add(line.ToString());
                comboBoxAmpLine.Items.Add(line.ToString());
                comboBoxLXLine.Items.Add(line.ToString());
            }

            checkBoxInvertAmpOff.Checked = _copyConfig.InvertAmpControlLine;
            checkBoxInvertExposure.Checked = _copyConfig.InvertExposureControlLine;
            checkBoxInvertLXControl.Checked = _copyConfig.InvertLXControlLine;

            // Selecting an item raises SelectedIndexChanged, which writes the same value back into
            // the copy; a stored value with no matching item leaves the list unselected.
            SetDefaultItem(comboBoxExposureLine, _copyConfig.ExposureControlLine.ToString());
            SetDefaultItem(comboBoxAmpLine, _copyConfig.AmpControlLine.ToString());
            SetDefaultItem(comboBoxLXLine, _copyConfig.LXControlLine.ToString());
            SetDefaultItem(comboBoxCOMPort, _copyConfig.portName);
            // Called explicitly because the handlers run only when a selection actually happens,
            // e.g. not when the saved port is no longer present.
            SetOKButtonState();
        }

        /// <summary>
        /// Compares each entry to the string by value; with duplicates the last match ends up
        /// selected, and no match leaves the selection as it was.
        /// </summary>
        private static void SetDefaultItem(ComboBox comboBox, string item)
        {
            foreach (var comboItem in comboBox.Items)
            {
                if (item == (string) comboItem)
                    comboBox.SelectedItem = comboItem;
            }
        }

        private void comboBoxCOMPort_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Yields null when nothing is selected, which keeps OK disabled.
            _copyConfig.portName = comboBoxCOMPort.SelectedItem as string;
            SetOKButtonState();
        }

	    private void SetOKButtonState()
	    {
            // OK needs both a real exposure line and a port, e.g. port "COM3" with exposure None
            // leaves the button disabled.
            buttonOK.Enabled = _copyConfig.ExposureControlLine != SerialLine.None
			                   && !string.IsNullOrEmpty(_copyConfig.portName);
	    }

	    private void comboBoxExposureLine_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            _copyConfig.ExposureControlLine = (SerialLine)System.Enum.Parse(typeof(SerialLine), (string)comboBoxExposureLine.SelectedItem);
            SetOKButtonState();
        }

        private void comboBoxAmpLine_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            _copyConfig.AmpControlLine = (SerialLine)Enum.Parse(typeof(SerialLine), (string)comboBoxAmpLine.SelectedItem);
        }

        private void comboBoxLXLine_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            _copyConfig.LXControlLine = (SerialLine)Enum.Parse(typeof(SerialLine), (string)comboBoxLXLine.SelectedItem);
        }

        private void checkBoxInvertExposure_CheckedChanged(object sender, System.EventArgs e)
        {
            _copyConfig.InvertExposureControlLine = checkBoxInvertExposure.Checked;
        }

        private void checkBoxInvertAmpOff_CheckedChanged(object sender, System.EventArgs e)
        {
            _copyConfig.InvertAmpControlLine = checkBoxInvertAmpOff.Checked;
        }

        private void checkBoxInvertLXControl_CheckedChanged(object sender, System.EventArgs e)
        {
            _copyConfig.InvertLXControlLine = checkBoxInvertLXControl.Checked;
        }

        private void buttonOK_Click(object sender, System.EventArgs e)
        {
            // Marks the dialog accepted, then copies the edited values into the caller's
            // configuration before closing.
            DialogResult = DialogResult.OK;

            // Apply changes made
            _config.ApplyConfig(_copyConfig);
            Close();
        }

        private void buttonCancel_Click(object sender, System.EventArgs e)
        {
            // The caller's configuration is left exactly as passed in; the edited copy is simply
            // dropped.
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // components owns the tooltip, so disposing it releases that as well.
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
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SerialLXConfigControl));
			this.label1 = new System.Windows.Forms.Label();
			this.comboBoxCOMPort = new System.Windows.Forms.ComboBox();
			this.label2 = new System.Windows.Forms.Label();
			this.comboBoxExposureLine = new System.Windows.Forms.ComboBox();
			this.checkBoxInvertExposure = new System.Windows.Forms.CheckBox();
			this.checkBoxInvertAmpOff = new System.Windows.Forms.CheckBox();
			this.comboBoxAmpLine = new System.Windows.Forms.ComboBox();
			this.label3 = new System.Windows.Forms.Label();
			this.checkBoxInvertLXControl = new System.Windows.Forms.CheckBox();
			this.comboBoxLXLine = new System.Windows.Forms.ComboBox();
			this.label4 = new System.Windows.Forms.Label();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.buttonOK = new System.Windows.Forms.Button();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.SuspendLayout();
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// comboBoxCOMPort
			// 
			this.comboBoxCOMPort.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxCOMPort.FormattingEnabled = true;
			resources.ApplyResources(this.comboBoxCOMPort, "comboBoxCOMPort");
			this.comboBoxCOMPort.Name = "comboBoxCOMPort";
			this.toolTip1.SetToolTip(this.comboBoxCOMPort, resources.GetString("comboBoxCOMPort.ToolTip"));
			this.comboBoxCOMPort.SelectedIndexChanged += new System.EventHandler(this.comboBoxCOMPort_SelectedIndexChanged);
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// comboBoxExposureLine
			// 
			this.comboBoxExposureLine.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxExposureLine.FormattingEnabled = true;
			resources.ApplyResources(this.comboBoxExposureLine, "comboBoxExposureLine");
			this.comboBoxExposureLine.Name = "comboBoxExposureLine";
			this.toolTip1.SetToolTip(this.comboBoxExposureLine, resources.GetString("comboBoxExposureLine.ToolTip"));
			this.comboBoxExposureLine.SelectedIndexChanged += new System.EventHandler(this.comboBoxExposureLine_SelectedIndexChanged);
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
			// comboBoxAmpLine
			// 
			this.comboBoxAmpLine.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxAmpLine.FormattingEnabled = true;
			resources.ApplyResources(this.comboBoxAmpLine, "comboBoxAmpLine");
			this.comboBoxAmpLine.Name = "comboBoxAmpLine";
			this.toolTip1.SetToolTip(this.comboBoxAmpLine, resources.GetString("comboBoxAmpLine.ToolTip"));
			this.comboBoxAmpLine.SelectedIndexChanged += new System.EventHandler(this.comboBoxAmpLine_SelectedIndexChanged);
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
			// comboBoxLXLine
			// 
			this.comboBoxLXLine.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxLXLine.FormattingEnabled = true;
			resources.ApplyResources(this.comboBoxLXLine, "comboBoxLXLine");
			this.comboBoxLXLine.Name = "comboBoxLXLine";
			this.toolTip1.SetToolTip(this.comboBoxLXLine, resources.GetString("comboBoxLXLine.ToolTip"));
			this.comboBoxLXLine.SelectedIndexChanged += new System.EventHandler(this.comboBoxLXLine_SelectedIndexChanged);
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
			// SerialLXConfigControl
			// 
			this.AcceptButton = this.buttonOK;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.buttonCancel;
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.checkBoxInvertLXControl);
			this.Controls.Add(this.comboBoxLXLine);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.checkBoxInvertAmpOff);
			this.Controls.Add(this.comboBoxAmpLine);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.checkBoxInvertExposure);
			this.Controls.Add(this.comboBoxExposureLine);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.comboBoxCOMPort);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SerialLXConfigControl";
			this.ShowInTaskbar = false;
			this.ResumeLayout(false);
			this.PerformLayout();

        }
        #endregion
    }
}
