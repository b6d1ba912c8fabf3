/*
 * Dialog for choosing how a capture is limited: unlimited, a frame count, a time span or a single
 * frame, plus an optional repeated sequence with a count and an interval. On load it restores the
 * previous choices from application settings. On OK it saves them, builds a
 * CaptureLimitConfiguration from the controls, assigns it to the camera model and closes with OK.
 * Each change of limit type runs RefreshEnabledStates, which enables only the inputs that matter
 * for that type. Durations are edited in time-of-day pickers, and their value is read and written
 * as seconds since midnight.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using RenreVia.Base;
using RenreVia.Properties;
using RenreVia.Models;

namespace RenreVia.UI {
    public class StartCaptureForm : Form {
        /// <summary>
        /// Camera whose CanCountFrames and CanStillCapture decide which limit types can be picked;
        /// it receives the finished configuration on OK.
        /// </summary>
        private readonly Camera _model;

        public StartCaptureForm(Camera model) {
            _model = model;
            InitializeComponent();
            // The date part is pinned to today, so only the time of day carries the duration.
            dtpTimeLimit.Value = DateTime.Now.Date;
            dtpCaptureInterval.MinDate = DateTime.Now.Date;
            dtpCaptureInterval.Value = DateTime.Now.Date;
            // Applies the enabled states for the designer default, where Unlimited is checked,
            // before Load runs.
            RefreshEnabledStates();
            Focus();
        }

        private void StartCaptureForm_Load(object sender, EventArgs e) {
            // Frame-limited capture is offered only when the camera can count frames.
            optFrameLimited.Enabled = _model.CanCountFrames;
            try {
                var parsed_type = (CaptureLimitType)Enum.Parse(typeof(CaptureLimitType), Settings.Default.CaptureLimitType);
                switch (parsed_type) {
                    case CaptureLimitType.Unlimited:
                        optUnlimited.Checked = true;
                        break;
                    case CaptureLimitType.FrameLimited:
                        // A saved FrameLimited choice falls back to Unlimited when this camera
                        // cannot count frames, so a disabled option is never left selected.
                        if (_model.CanCountFrames) {
                            optFrameLimited.Checked = true;
                        } else {
                            optUnlimited.Checked = true;
                        }
                        break;
                    case CaptureLimitType.TimeLimited:
                        optTimeLimited.Checked = true;
                        break;
                    case CaptureLimitType.SingleFrame:
                        radioButtonSingleFrame.Checked = true;
                        break;
                }
                // A value above the designer maximum of 999999 or below 0 throws here and lands in
                // the catch.
                txtNumFrames.Value = Settings.Default.CaptureLimitFrames;
                var time = Settings.Default.CaptureLimitTime;
                // Seconds are added to midnight, so a saved 90 shows as 00:01:30.
                dtpTimeLimit.Value = DateTime.Today.AddSeconds(time);

                time = Settings.Default.SequenceInterval;
                dtpCaptureInterval.Value = DateTime.Today.AddSeconds(time);

                nudCaptureCount.Value = Settings.Default.SequenceCount;

                checkBoxLimit.Checked = Settings.Default.SequenceEnabled;
            } catch (Exception) {
                optUnlimited.Checked = true;
                txtNumFrames.Value = 0;
            }
        }


        /// <summary>
        /// Built anew on each read from the current controls. The count is 1 when the sequence box
        /// is unchecked, and the interval is always the picker's seconds, for example 00:05:00
        /// gives 300.
        /// </summary>
        public CaptureLimitConfiguration Configuration {
            get {
                return new CaptureLimitConfiguration {
                    CaptureLimitType = CaptureLimitType,
                    CaptureLimitValue = CaptureLimitValue,
                    CaptureSequenceCount = checkBoxLimit.Checked ? (int)nudCaptureCount.Value : 1,
                    CaptureSequenceInterval = (int) dtpCaptureInterval.Value.TimeOfDay.TotalSeconds
                };
            }
        }

        /// <summary>
        /// Checks the radio buttons in a fixed order and falls back to Unlimited when none of the
        /// other three is checked.
        /// </summary>
        private CaptureLimitType CaptureLimitType {
            get {
                if (optFrameLimited.Checked) {
                    return CaptureLimitType.FrameLimited;
                }
                if (optTimeLimited.Checked) {
                    return CaptureLimitType.TimeLimited;
                }
                if (radioButtonSingleFrame.Checked) {
                    return CaptureLimitType.SingleFrame;
                }
                return CaptureLimitType.Unlimited;
            }
        }

        /// <summary>
        /// The meaning depends on the type: 1 for a single frame, 0 for unlimited, the frame count,
        /// or seconds for a time limit (00:10:00 gives 600).
        /// </summary>
        private int CaptureLimitValue {
            get {
                switch (CaptureLimitType) {
                    case CaptureLimitType.SingleFrame:
                        return 1;
                    case CaptureLimitType.Unlimited:
                        return 0;
                    case CaptureLimitType.FrameLimited:
                        return (int)txtNumFrames.Value;
                    case CaptureLimitType.TimeLimited:
                        return (int) dtpTimeLimit.Value.TimeOfDay.TotalSeconds;
                    default:
                        return 0;
                }
            }
        }

        private void buttonOk_Click(object sender, EventArgs e) {
            // Stored as the enum name so that Load's Enum.Parse can read it back.
            Settings.Default.CaptureLimitType = CaptureLimitType.ToString();
            Settings.Default.CaptureLimitFrames = (int)txtNumFrames.Value;
            Settings.Default.CaptureLimitTime = (int) dtpTimeLimit.Value.TimeOfDay.TotalSeconds;
            Settings.Default.SequenceEnabled = checkBoxLimit.Checked;
            // For an unlimited capture, the sequence count and interval settings are not saved, and the
            // count control is reset to 1. Configuration is read after this, so it carries a count
            // of 1.
            if (CaptureLimitType == CaptureLimitType.Unlimited) {
                nudCaptureCount.Value = 1;
            } else {
                Settings.Default.SequenceCount = (int)nudCaptureCount.Value;
                Settings.Default.SequenceInterval = (int) dtpCaptureInterval.Value.TimeOfDay.TotalSeconds;
            }
            // Persists all settings, including the ones that are left unchanged for Unlimited.
            Settings.Default.Save();

            _model.CaptureConfig = Configuration;
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Cancel leaves both the settings and the camera model untouched.
        /// </summary>
        private void button1_Click(object sender, EventArgs e) {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void StartCaptureForm_Shown(object sender, EventArgs e) {
            Focus();
            // Moves keyboard focus to OK once the dialog is on screen.
            btnOk.Focus();
        }

        private void StartCaptureForm_MouseEnter(object sender, EventArgs e) {
            Focus();
        }

        private void CheckedChanged(object sender, EventArgs e) {
            RefreshEnabledStates();
        }

        /// <summary>
        /// Single frame needs still capture, and if it is checked but now disabled, Unlimited is
        /// selected instead. The switch then enables only the input for the chosen type, and the
        /// sequence group stays disabled only for Unlimited.
        /// </summary>
        private void RefreshEnabledStates() {
            radioButtonSingleFrame.Enabled = _model.CanStillCapture;
            if (radioButtonSingleFrame.Checked && !radioButtonSingleFrame.Enabled) {
                optUnlimited.Checked = true;
            }
            switch (CaptureLimitType) {
                case CaptureLimitType.SingleFrame:
                    txtNumFrames.Enabled = false;
                    dtpTimeLimit.Enabled = false;
                    groupBoxSequence.Enabled = true;
                    break;

                case CaptureLimitType.Unlimited:
                    txtNumFrames.Enabled = false;
                    dtpTimeLimit.Enabled = false;
                    groupBoxSequence.Enabled = false;
                    break;

                case CaptureLimitType.FrameLimited:
                    txtNumFrames.Enabled = true;
                    dtpTimeLimit.Enabled = false;
                    groupBoxSequence.Enabled = true;
                    break;

                case CaptureLimitType.TimeLimited:
                    txtNumFrames.Enabled = false;
                    dtpTimeLimit.Enabled = true;
                    groupBoxSequence.Enabled = true;
                    break;
            }
        }

        private void nudCaptureCount_ValueChanged(object sender, EventArgs e) {
            // The interval matters only when more than one capture is taken, so a count of 1
            // disables it.
            dtpCaptureInterval.Enabled = nudCaptureCount.Value > 1;
        }

        private void checkBoxLimit_CheckedChanged(object sender, EventArgs e) {
            // Checking the box enables the interval picker too, even at a count of 1, until the
            // count next changes.
            nudCaptureCount.Enabled = checkBoxLimit.Checked;
            dtpCaptureInterval.Enabled = checkBoxLimit.Checked;
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private IContainer components = null;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StartCaptureForm));
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOk = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.radioButtonSingleFrame = new System.Windows.Forms.RadioButton();
            this.txtNumFrames = new System.Windows.Forms.NumericUpDown();
            this.dtpTimeLimit = new System.Windows.Forms.DateTimePicker();
            this.optTimeLimited = new System.Windows.Forms.RadioButton();
            this.optFrameLimited = new System.Windows.Forms.RadioButton();
            this.optUnlimited = new System.Windows.Forms.RadioButton();
            this.groupBoxSequence = new System.Windows.Forms.GroupBox();
            this.checkBoxLimit = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.dtpCaptureInterval = new System.Windows.Forms.DateTimePicker();
            this.nudCaptureCount = new System.Windows.Forms.NumericUpDown();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txtNumFrames)).BeginInit();
            this.groupBoxSequence.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudCaptureCount)).BeginInit();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.button1_Click);
            // 
            // btnOk
            // 
            resources.ApplyResources(this.btnOk, "btnOk");
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Name = "btnOk";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.buttonOk_Click);
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this.radioButtonSingleFrame);
            this.groupBox1.Controls.Add(this.txtNumFrames);
            this.groupBox1.Controls.Add(this.dtpTimeLimit);
            this.groupBox1.Controls.Add(this.optTimeLimited);
            this.groupBox1.Controls.Add(this.optFrameLimited);
            this.groupBox1.Controls.Add(this.optUnlimited);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // radioButtonSingleFrame
            // 
            resources.ApplyResources(this.radioButtonSingleFrame, "radioButtonSingleFrame");
            this.radioButtonSingleFrame.Name = "radioButtonSingleFrame";
            this.radioButtonSingleFrame.TabStop = true;
            this.radioButtonSingleFrame.UseVisualStyleBackColor = true;
            // 
            // txtNumFrames
            // 
            resources.ApplyResources(this.txtNumFrames, "txtNumFrames");
            this.txtNumFrames.Maximum = new decimal(new int[] {
            999999,
            0,
            0,
            0});
            this.txtNumFrames.Name = "txtNumFrames";
            // 
            // dtpTimeLimit
            // 
            resources.ApplyResources(this.dtpTimeLimit, "dtpTimeLimit");
            this.dtpTimeLimit.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpTimeLimit.Name = "dtpTimeLimit";
            this.dtpTimeLimit.ShowUpDown = true;
            this.dtpTimeLimit.Value = new System.DateTime(2010, 9, 26, 0, 0, 0, 0);
            // 
            // optTimeLimited
            // 
            resources.ApplyResources(this.optTimeLimited, "optTimeLimited");
            this.optTimeLimited.Name = "optTimeLimited";
            this.optTimeLimited.TabStop = true;
            this.optTimeLimited.UseVisualStyleBackColor = true;
            this.optTimeLimited.CheckedChanged += new System.EventHandler(this.CheckedChanged);
            // 
            // optFrameLimited
            // 
            resources.ApplyResources(this.optFrameLimited, "optFrameLimited");
            this.optFrameLimited.Name = "optFrameLimited";
            this.optFrameLimited.TabStop = true;
            this.optFrameLimited.UseVisualStyleBackColor = true;
            this.optFrameLimited.CheckedChanged += new System.EventHandler(this.CheckedChanged);
            // 
            // optUnlimited
            // 
            resources.ApplyResources(this.optUnlimited, "optUnlimited");
            this.optUnlimited.Checked = true;
            this.optUnlimited.Name = "optUnlimited";
            this.optUnlimited.TabStop = true;
            this.optUnlimited.UseVisualStyleBackColor = true;
            this.optUnlimited.CheckedChanged += new System.EventHandler(this.CheckedChanged);
            // 
            // groupBoxSequence
            // 
            resources.ApplyResources(this.groupBoxSequence, "groupBoxSequence");
            this.groupBoxSequence.Controls.Add(this.checkBoxLimit);
            this.groupBoxSequence.Controls.Add(this.label2);
            this.groupBoxSequence.Controls.Add(this.label1);
            this.groupBoxSequence.Controls.Add(this.dtpCaptureInterval);
            this.groupBoxSequence.Controls.Add(this.nudCaptureCount);
            this.groupBoxSequence.Name = "groupBoxSequence";
            this.groupBoxSequence.TabStop = false;
            // 
            // checkBoxLimit
            // 
            resources.ApplyResources(this.checkBoxLimit, "checkBoxLimit");
            this.checkBoxLimit.Checked = true;
            this.checkBoxLimit.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxLimit.Name = "checkBoxLimit";
            this.checkBoxLimit.UseVisualStyleBackColor = true;
            this.checkBoxLimit.CheckedChanged += new System.EventHandler(this.checkBoxLimit_CheckedChanged);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // dtpCaptureInterval
            // 
            resources.ApplyResources(this.dtpCaptureInterval, "dtpCaptureInterval");
            this.dtpCaptureInterval.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpCaptureInterval.MinDate = new System.DateTime(2011, 2, 3, 0, 0, 0, 0);
            this.dtpCaptureInterval.Name = "dtpCaptureInterval";
            this.dtpCaptureInterval.ShowUpDown = true;
            this.dtpCaptureInterval.Value = new System.DateTime(2011, 2, 3, 0, 5, 0, 0);
            // 
            // nudCaptureCount
            // 
            resources.ApplyResources(this.nudCaptureCount, "nudCaptureCount");
            this.nudCaptureCount.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.nudCaptureCount.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudCaptureCount.Name = "nudCaptureCount";
            this.nudCaptureCount.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudCaptureCount.ValueChanged += new System.EventHandler(this.nudCaptureCount_ValueChanged);
            // 
            // StartCaptureForm
            // 
            this.AcceptButton = this.btnOk;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ControlBox = false;
            this.Controls.Add(this.groupBoxSequence);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "StartCaptureForm";
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.StartCaptureForm_Load);
            this.Shown += new System.EventHandler(this.StartCaptureForm_Shown);
            this.MouseEnter += new System.EventHandler(this.StartCaptureForm_MouseEnter);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txtNumFrames)).EndInit();
            this.groupBoxSequence.ResumeLayout(false);
            this.groupBoxSequence.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudCaptureCount)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.GroupBox groupBox1;
        /// <summary>
        /// A NumericUpDown with a range from 0 to the designer maximum of 999999.
        /// </summary>
        private System.Windows.Forms.NumericUpDown txtNumFrames;
        private System.Windows.Forms.DateTimePicker dtpTimeLimit;
        private System.Windows.Forms.RadioButton optTimeLimited;
        private System.Windows.Forms.RadioButton optFrameLimited;
        private System.Windows.Forms.RadioButton optUnlimited;
        private System.Windows.Forms.GroupBox groupBoxSequence;
        private System.Windows.Forms.RadioButton radioButtonSingleFrame;
        private System.Windows.Forms.CheckBox checkBoxLimit;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        /// <summary>
        /// Holds the pause between sequence captures as a time of day.
        /// </summary>
        private DateTimePicker dtpCaptureInterval;
        private NumericUpDown nudCaptureCount;
    }
}
