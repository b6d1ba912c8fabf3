/*
 * Shared logic for controls that pick a calibration frame file from a recent-file list. Choosing a
 * file, by browsing or by setting Value, loads the frame through FrameLoader in the colour planes
 * and bit depth the subclass asks for. The frame is checked against the camera resolution and
 * stored under a lock, and the subclass can react in AfterLoadedFrame. When a load fails the
 * control falls back to the none entry and tries to restore the previous value. Subclasses supply
 * the browse folder, the frame type name, the target format and how the list is saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using RenreVia.Base.FileWriters;
using RenreVia.Base.Interfaces;
using RenreVia.Base.Utilities;

namespace RenreVia.Base.PropertyControls
{
    public abstract class FileSelectionControlBase : DiscreteValuePropertyControl, IDisposable
    {
        protected readonly string _cameraName;
        protected IResolution _resolutionControl;
        protected FileListFeature _feature;
        /// <summary>
        /// The loaded frame, replaced and released only while _lock is held; GetFrameReference
        /// hands out references to it.
        /// </summary>
        private BufferFrame _frame;
        private readonly object _lock = new object();
        /// <summary>
        /// Value before the current change, used to restore the selection when the new file fails
        /// to load.
        /// </summary>
        private string _previous;
        private bool _preventRecursion;
        /// <summary>
        /// Set while ReloadFrame switches to none, so that this internal change does not overwrite
        /// _previous.
        /// </summary>
        private bool _dontSetPrevious;

        /// <summary>
        /// Paths that no longer exist are skipped. Each AddValue inserts at index 1, so saved [a,
        /// b] comes out as [none, b, a].
        /// </summary>
        protected FileSelectionControlBase(PropertyName name, IPreviewControl previewControl, string cameraName, IResolution resolutionControl, IEnumerable<string> savedValues) : base(new FileListFeature(name), previewControl, false)
        {
            PropertiesButtonText = "Browse...";
            _cameraName = cameraName;
            _resolutionControl = resolutionControl;
            _feature = (FileListFeature) MainFeature;
            foreach (var x in savedValues)
            {
                if (System.IO.File.Exists(x))
                    _feature.AddValue(x);
            }

        }

        public override bool HasProperties => true;

        public override bool CanAddNewValues => true;

        protected abstract string GetFolderToBrowse();
        protected abstract void SaveValues(IEnumerable<string> enumerable);
        protected abstract string GetFrameType();
        protected abstract int GetTargetBitDepth();
        protected abstract int GetTargetColorPlanes();

        public override void ShowProperties(IWin32Window parentWindow)
        {
            var oldValue = Value;
            // A cancelled browse returns an empty path and changes nothing.
            var file = FrameLoader.BrowseForFrame(GetFolderToBrowse(), GetFrameType(), ShouldPreferSavedLocation());
            if (!string.IsNullOrEmpty(file))
                LoadImageImpl(file, oldValue);
        }

        /// <summary>
        /// The list, the available-values event and the Changed event are updated only after a
        /// successful load; oldValue is captured before the dialog opens.
        /// </summary>
        private void LoadImageImpl(string selectedFile, string oldValue)
        {
            if (LoadFrame(selectedFile))
            {
                UpdateList(selectedFile);
                SendAvailableValuesChanged();
                SendChangedEvent(new CameraPropertyChangedEventArgs(oldValue, Value));
            }
        }

        protected virtual bool ShouldPreferSavedLocation()
        {
            return true;
        }

        private void UpdateList(string selectedFile)
        {
            // New paths are added and the list is saved at once; the feature's value is then set
            // directly to the chosen file.
            if (!_feature.GetAvailableValues().Contains(selectedFile))
            {
                _feature.AddValue(selectedFile);
                SaveValues();
            }
            _feature.Value = selectedFile;
        }

        private void SaveValues()
        {
            // Skip(1) leaves out the none entry, so only file paths are saved.
            SaveValues(_feature.GetAvailableValues().Skip(1));
        }

        private bool LoadFrame(string selectedFile)
        {
            // Choosing none releases any frame and counts as a successful load.
            if (selectedFile == Resource.DarkSelectionControl_ReloadFrame_None)
            {
                ReleaseFrame();
                return true;
            }

            Logger.Info($"Loading {GetFrameType()} frame from {selectedFile}");
            // The callback logs each load problem and, when WarnOnLoadFail is set, also shows a
            // notification; a null frame afterwards is handled below.
            var frame = FrameLoader.Load(selectedFile, GetTargetColorPlanes(), GetTargetBitDepth(), false, s =>
            {
                Logger.Warn(GetFrameType() + " failed to load due to " + s);
                if (WarnOnLoadFail)
                {
                    var type = GetFrameType();
                    NotificationHub.SendNotificiation("Warning - Loading " + type.ToLower() + " frame : " + s,
                        NotificationStatus.Warning, true, 30,
                        null, null, null);
                }
            });
                
            if (frame != null)
            {
                // The old frame is kept until the size check passes, so a size mismatch leaves it
                // loaded.
                if (EnforceSizeMatch)
                {
                    var resSize = _resolutionControl.GetSize();
                    var fileSize = new System.Drawing.Size(frame.Info.Width, frame.Info.Height);
                    // A frame is accepted when it matches either the current binned size or the
                    // full sensor size divided by binning. With a 4000x3000 sensor at bin 2, a
                    // 2000x1500 frame is accepted and a 4000x3000 one is not.
                    if (fileSize != resSize && fileSize != _resolutionControl.GetMaxBinnedSize())
                    {
                        var buff = GetFrameType();
                        MessageBoxHub.Instance.Show($"Selected {buff.ToLower()} frame size ({fileSize}) does not match camera resolution ({resSize})",
                            "Cannot use Selected " + buff + " Frame",
                            MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                        // The rejected frame is released here, because it never reaches _frame.
                        frame.Release();
                        return false;
                    }
                }
                lock (_lock)
                {
                    // The old frame is released and replaced under the same lock that
                    // GetFrameReference takes.
                    _frame?.Release();
                    _frame = frame;
                }
                // Called only after the new frame is stored, so subclasses can check it with
                // HasFrame or release it.
                AfterLoadedFrame(selectedFile);

                return true;
            }

            Logger.Warn(GetFrameType() + " failed to load.");
            if (WarnOnLoadFail)
            {
                MessageBoxHub.Instance.Show($"Frame could not be loaded.\r\n\r\n{selectedFile}", "Invalid Frame",
                    MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
            }
                
            return false;
        }

        protected virtual bool WarnOnLoadFail => true;

        protected virtual bool EnforceSizeMatch => true;

        protected virtual void AfterLoadedFrame(string selectedFile)
        { }

        protected void ReleaseFrame()
        {
            lock (_lock)
            {
                _frame?.Release();
                _frame = null;
            }
        }

        /// <summary>
        /// Remembers the value before the change unless ReloadFrame is falling back to none.
        /// </summary>
        protected override void BeforeValueChange(object newValue)
        {
            if (!_dontSetPrevious)
                _previous = Value;
        }

        protected bool HasFrame()
        {
            // Reads _frame without taking the lock.
            return _frame != null;
        }

        public FrameReference GetFrameReference()
        {
            lock (_lock)
            {
                // Null when no frame is loaded; otherwise a new FrameReference is made while the
                // lock is held.
                return _frame == null ? null : new FrameReference(_frame);
            }
        }

        protected override void AfterValueChange()
        {
            // A value set from outside that is not in the list yet is added and saved first.
            var currentValue = MainFeature.Value;
            if (!string.IsNullOrEmpty(currentValue) && !AvailableValues.Contains(currentValue))
            {
                UpdateList(currentValue);
                SendAvailableValuesChanged();
            }

            // When the load fails and there is a different, non-empty previous value, that value
            // is set again; _preventRecursion stops the restore from running this branch a second
            // time. Changed is sent either way, with the previous and the final value.
            if (!ReloadFrame() && !_preventRecursion && !string.IsNullOrEmpty(_previous) && _previous != Value)
            {
                _preventRecursion = true;
                Value = _previous;
                _preventRecursion = false;
            }

            SendChangedEvent(new CameraPropertyChangedEventArgs(_previous, Value));
        }

        public bool ReloadFrame()
        {
            // On failure the frame is released and the value is switched to none with
            // _dontSetPrevious set, so _previous still holds the value to restore.
            var file = MainFeature.Value;
            if (!LoadFrame(file))
            {
                ReleaseFrame();
                _dontSetPrevious = true;
                Value = Resource.DarkSelectionControl_ReloadFrame_None;
                _dontSetPrevious = false;
                return false;
            }

            return true;
        }


        private void ReleaseUnmanagedResources()
        {
            lock (_lock)
            {
                // Releases the frame under the lock but leaves the field set.
                _frame?.Release();
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            ReleaseUnmanagedResources();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The finalizer releases the frame too, unless Dispose has already run and suppressed it.
        /// </summary>
        ~FileSelectionControlBase()
        {
            Dispose(false);
        }

        public void RemoveValue(string o)
        {
            // Index 0, the none entry, is never removed; after a removal listeners are told and
            // the list is saved.
            if (AvailableValues.Contains(o) && AvailableValues.IndexOf(o) > 0)
            {
                (MainFeature as FileListFeature)?.RemoveValue(o);
                SendAvailableValuesChanged();
                SaveValues();
            }
        }
    }
}
