/*
 * Shows a GPS status window owned by a parent window and lets the user copy the GPS time into the
 * Windows system clock. Status snapshots arrive through Update, possibly from another thread, and
 * are marshalled to the UI thread. Each snapshot is stored under a lock, rendered as text, and
 * enables the sync button only while the status is Locked. A user close hides the window instead
 * of destroying it, and ReallyClose is the way to close it for good.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace RenreVia.Cameras.QHY
{
    public class GPSInfoForm : Form
    {
        /// <summary>
        /// Owner passed to every Show call, so the window stays tied to its parent.
        /// </summary>
        private readonly IWin32Window _parentWindow;
        private bool _dontBlockClose;
        private readonly object _lock = new object();
        private GPSStatus _gpsInfo;
        /// <summary>
        /// Set once the user closes the window. From then on Update no longer reopens it, but Show
        /// still can.
        /// </summary>
        private bool _isHidden;

        private IContainer components;
        private TextBox textBox1;
        private Button buttonSync;
        private Label label1;
        private Label label2;
        private Label label3;

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool SetSystemTime(ref SYSTEMTIME st);

        public struct SYSTEMTIME
        {
            public short wYear;
            public short wMonth;
            public short wDayOfWeek;
            public short wDay;
            public short wHour;
            public short wMinute;
            public short wSecond;
            public short wMilliseconds;
        }

        public GPSInfoForm(System.Windows.Forms.IWin32Window parentWindow)
        {
            _parentWindow = parentWindow;
            InitializeComponent();
            // Stays disabled until Update receives a Locked status.
            buttonSync.Enabled = false;
        }

        internal new void Show()
        {
            if (!Visible)
            {
                base.Show(_parentWindow);
            }
        }

        internal void Update(GPSStatus gps)
        {
            if (InvokeRequired)
            {
                // Queues the same call on the UI thread and returns at once. The later run passes
                // the InvokeRequired check and does the real work.
                BeginInvoke(new Action(() => { Update(gps); }));
                return;
            }

            // The click handler reads this snapshot under the same lock.
            lock (_lock)
            {
                _gpsInfo = gps;
            }


            if (!Visible && !_isHidden)
            {
                Show(_parentWindow);
            }

            buttonSync.Enabled = (gps.Status == GPSStatus.StatusFlag.Locked);
            textBox1.Text = gps.ToString();
        }

        private void SetText(string text, bool goodTime)
        {
            if (!Visible)
            {
                base.Show(_parentWindow);
            }

            buttonSync.Enabled = goodTime;

            textBox1.Text = text;
        }

        public void ReallyClose()
        {
            _dontBlockClose = true;
            Close();
        }


        private void GPSInfoForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (_dontBlockClose)
                return;

            if (e.CloseReason == CloseReason.UserClosing)
            {
                // Cancelling turns the user's close into a hide, so the form and its fields
                // survive. Other close reasons, such as application exit, fall through and close
                // normally.
                e.Cancel = true;
                _isHidden = true;
                this.Hide();
            }
        }
        private void buttonSync_Click(object sender, EventArgs e)
        {
            GPSStatus i;
            lock (_lock)
            {
                i = _gpsInfo;
            }
            // get GPS time
            if((i != null) && (i.Status == GPSStatus.StatusFlag.Locked))
            {
                if (!SetSystemTime(i.GetGPSTimeNow()))
                {
                    // Only meaningful because the import sets SetLastError.
                    var errorCode = Marshal.GetLastWin32Error();
                    var errorString = new Win32Exception(errorCode).Message;
                    MessageBox.Show(this,
                        $"Failed to set system time with error {errorCode}.\r\n\r\n{errorString}\r\n\r\nYou must run as Adminstrator to set the system time.", "GPS Time Sync");
                }
                else
                {
                    MessageBox.Show(this, "System time set!", "GPS Time Sync");
                }
                
            }
            else
            {
                MessageBox.Show(this, "Invalid time, try again.", "GPS Time Sync");
            }
        }

        private static bool SetSystemTime(DateTime d)
        {
            // Each DateTime part is cast to short, for example 14:05:09.250 gives wHour 14,
            // wMinute 5, wSecond 9 and wMilliseconds 250. The Win32 call treats these fields as
            // UTC.
            var newTime = new SYSTEMTIME
            {
                wYear = (short) d.Year,
                wMonth = (short) d.Month,
                wDay = (short) d.Day,
                wHour = (short) d.Hour,
                wMinute = (short) d.Minute,
                wSecond = (short) d.Second,
                wMilliseconds = (short) d.Millisecond,
            };

            return SetSystemTime(ref newTime);
        }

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
            this.textBox1 = new TextBox();
            this.buttonSync = new Button();
            this.label1 = new Label();
            this.label2 = new Label();
            this.label3 = new Label();
            this.SuspendLayout();
            // 
            // textBox1
            // 
            this.textBox1.Dock = DockStyle.Top;
            this.textBox1.Font = new Font("Consolas", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.textBox1.Location = new Point(0, 0);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            this.textBox1.Size = new Size(284, 266);
            this.textBox1.TabIndex = 0;
            // 
            // buttonSync
            // 
            this.buttonSync.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left) | AnchorStyles.Right));
            this.buttonSync.Location = new Point(54, 369);
            this.buttonSync.Name = "buttonSync";
            this.buttonSync.Size = new Size(182, 23);
            this.buttonSync.TabIndex = 1;
            this.buttonSync.Text = "Set PC Time to GPS Time";
            this.buttonSync.UseVisualStyleBackColor = true;
            this.buttonSync.Click += new EventHandler(this.buttonSync_Click);
            // 
            // label1
            // 
            this.label1.Location = new Point(12, 273);
            this.label1.Name = "label1";
            this.label1.Size = new Size(260, 30);
            this.label1.TabIndex = 2;
            this.label1.Text = "Once the GPS has a status of 'Locked' you can set the system time to the GPS time.";
            // 
            // label2
            // 
            this.label2.Location = new Point(12, 303);
            this.label2.Name = "label2";
            this.label2.Size = new Size(260, 30);
            this.label2.TabIndex = 3;
            this.label2.Text = "To set the system time you must run RenreVia as Administrator.";
            // 
            // label3
            // 
            this.label3.Location = new Point(12, 333);
            this.label3.Name = "label3";
            this.label3.Size = new Size(260, 30);
            this.label3.TabIndex = 4;
            this.label3.Text = "Choose a short exposure and high frame rate to ensure an accurate sync.\r\n";
            // 
            // GPSInfoForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(284, 404);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.buttonSync);
            this.Controls.Add(this.textBox1);
            this.MaximizeBox = false;
            this.Name = "GPSInfoForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "GPS Status";
            this.FormClosing += new FormClosingEventHandler(this.GPSInfoForm_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
