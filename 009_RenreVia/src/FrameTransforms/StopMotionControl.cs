using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using RenreVia.Base;
using RenreVia.Base.Interfaces;

namespace RenreVia.FrameTransforms
{
    /// <summary>
    /// Stop motion panel: "Take frame" saves the next preview frame as a numbered PNG in the
    /// chosen folder, and the last taken frame is laid over the live preview (onion skin) at the
    /// chosen strength so the next pose can be lined up.
    /// </summary>
    public class StopMotionControl : UserControl
    {
        private readonly OnionSkinTransform _transform = new OnionSkinTransform();
        private readonly TrackBar _opacity = new TrackBar { Minimum = 0, Maximum = 100, Value = 50, TickFrequency = 10, Width = 150 };
        private readonly Label _status = new Label { AutoSize = true };

        public StopMotionControl()
        {
            Folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), "StopMotion");
            var panel = new FlowLayoutPanel { Dock = DockStyle.Fill };
            var take = new Button { Text = "Take frame", AutoSize = true };
            take.Click += (s, e) => _transform.TakeNext = true;
            var folder = new Button { Text = "Folder...", AutoSize = true };
            folder.Click += (s, e) => ChooseFolder();
            _opacity.ValueChanged += (s, e) => _transform.Opacity = _opacity.Value / 100.0;
            panel.Controls.Add(take);
            panel.Controls.Add(folder);
            panel.Controls.Add(new Label { Text = "Onion skin", AutoSize = true });
            panel.Controls.Add(_opacity);
            panel.Controls.Add(_status);
            Controls.Add(panel);
            Height = 50;
            _transform.Opacity = 0.5;
            _transform.FrameTaken += (s, e) =>
            {
                var file = SaveFrame(e);
                if (IsHandleCreated)
                    BeginInvoke(new Action(() => _status.Text = $"{_transform.FramesTaken} frames, last {Path.GetFileName(file)}"));
            };
        }

        public IFrameTransform Transform => _transform;

        /// <summary>
        /// Where taken frames are written, as frame_0001.png, frame_0002.png...
        /// </summary>
        public string Folder { get; set; }

        private void ChooseFolder()
        {
            using (var dlg = new FolderBrowserDialog { SelectedPath = Folder })
            {
                if (dlg.ShowDialog(this) == DialogResult.OK)
                    Folder = dlg.SelectedPath;
            }
        }

        private string SaveFrame(Bitmap bitmap)
        {
            Directory.CreateDirectory(Folder);
            string file;
            var n = 1;
            do
                file = Path.Combine(Folder, $"frame_{n++:0000}.png");
            while (File.Exists(file));
            bitmap.Save(file, ImageFormat.Png);
            return file;
        }
    }
}
