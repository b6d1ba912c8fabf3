/*
 * Presents a filter wheel as a discrete-value property whose values are the wheel's filter names.
 * The nested WheelFeature translates between the wheel's 1-based Position and an index into its
 * cached array of names. The outer control listens to the wheel's position and connection events
 * to refresh that cache and raise change notifications. Because it is device independent and needs
 * no stopped preview, CaptureControl.WriteState leaves it out by default, and profile loading
 * applies it in the second pass.
 */
#define CODE_ANALYSIS
using RenreVia.Base.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Forms;

namespace RenreVia.Base.PropertyControls
{
    public class WheelPropertyControl : DiscreteValuePropertyControl, IDiscreteValueHardwarePropertyControl
    {
        #region WheelFeature class
        private class WheelFeature : IEnumFeature
        {
            private readonly IWheel _wheel;
            /// <summary>
            /// Cached filter names: empty while the wheel is disconnected, and replaced only when
            /// the wheel reports a different list.
            /// </summary>
            private string[] _names;

            public WheelFeature(PropertyName name, IWheel wheel)
            {
                Name = name;
                _wheel = wheel;
                Refresh();
            }

            public PropertyName Name { get; }

            /// <summary>
            /// SuppressMessage is compiled in only when CODE_ANALYSIS is defined, which is why the
            /// symbol is defined at the top of the file.
            /// </summary>
            [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
            public string Id => null;

            public bool IsImplemented => _wheel != null;
            public bool IsAvailable => _wheel != null; // here we are always available, as IsDisplayable will be checked instead
            public bool IsReadable => _wheel != null;
            public bool IsWritable => _wheel != null;

            public string Value
            {
                get
                {
                    if (!_wheel.Connected)
                        return null;
                    // Position is 1-based: with five filters, Position 3 gives index 2 and the
                    // third name, while Position 0 or 6 falls outside the range and yields the
                    // placeholder string.
                    var index = _wheel.Position - 1;
                    if (index < 0 || index >= _names.Length)
                    {
                        Utilities.Logger.Warn($"Bad index value from filter wheel proxy - received {index}. We have {_names.Length} filters...");
                        return "<Bad Wheel Index>";
                    }
                    return _names[index];

                }
                set
                {
                    // A name that is not in the list is ignored, and the first name sets Position
                    // 1.
                    var index = _names.IndexOf(value);
                    if (index >= 0)
                        _wheel.Position = index + 1;
                }
            }

            public IEnumerable<string> GetAvailableValues()
            {
                return _names;
            }

            public void Refresh()
            {
                if (_wheel.Connected)
                {
                    var newNames = _wheel.FilterNames.ToArray();
                    if (_names == null || !_names.SequenceEqual(newNames))
                    {
                        Utilities.Logger.Info($"Filter names from wheel are {string.Join(", ",newNames.Select(x => x ?? "<null>"))}");
                        _names = newNames;
                        for (var i = 0; i < _names.Length; i++)
                        {
                            // A null or blank name gets a 1-based default, so the second entry
                            // becomes "Filter 2" and no offered value is null or empty.
                            if (string.IsNullOrEmpty(_names[i]))
                            {
                                Utilities.Logger.Warn($"Setting name of filter {i+1} to a non null/empty default");
                                _names[i] = $"Filter {i + 1}";
                            }
                        }
                    }
                }
                else
                {
                    // A disconnected wheel offers no values.
                    _names = new string[] {};
                }
            }

            public void ApplyValue()
            {
            }
        }

        #endregion

        private readonly IWheel _wheel;
        private readonly IWin32Window _mainWindow;

        /// <summary>
        /// The feature is built before the wheel events are hooked, and its constructor already
        /// reads the names if the wheel is connected.
        /// </summary>
        public WheelPropertyControl(PropertyName name, IWheel wheel, IPreviewControl previewControl, IWin32Window mainWindow) : base(new WheelFeature(name, wheel), previewControl, false)
        {
            _wheel = wheel;
            wheel.ConnectedChanged += WheelOnConnectedChanged;
            wheel.PositionChanged += WheelOnPositionChanged;
            _mainWindow = mainWindow;
            Id = CommonPropertyIDs.FilterWheel;
        }

        private void WheelOnPositionChanged(object sender, EventArgs e)
        {
            if (_wheel.Connected)
            {
                Refresh();
                // Sent on each position change while the wheel is connected, with a null old value
                // because the previous name is not kept here.
                SendChangedEvent(new CameraPropertyChangedEventArgs(null, Value));
            }
        }

        private void WheelOnConnectedChanged(object sender, EventArgs eventArgs)
        {
            OnConnectedChanged();
        }

        public override bool StopPreviewWhenChanging => false;
        public override bool HasProperties => true;

        public override void ShowProperties(IWin32Window parentWindow)
        {
            // The dialog is owned by the main window given to the constructor, not by
            // parentWindow; the refresh afterwards reads back any names or position changed in it.
            _wheel.ShowProperties(_mainWindow);
            Refresh();
        }

        public override void Refresh()
        {
            // The old value is captured first so that Changed is raised only when the name differs
            // after the refresh.
            var oldValue = Value;
            MainFeature.Refresh();
            SendAvailableValuesChanged();
            MainFeature.Refresh();
            if (oldValue != Value)
                SendChangedEvent(new CameraPropertyChangedEventArgs(oldValue, Value));
        }

        public override bool DeviceIndependent => true;

        #region IDiscreteValueHardwarePropertyControl Members

        public bool Connected
        {
            get => _wheel.Connected;
            set
            {
                // Setting the state the wheel already has does nothing and raises no event.
                if (_wheel.Connected == value) return;
                _wheel.Connected = value;
                OnConnectedChanged();
            }
        }

        public event EventHandler<EventArgs> ConnectedChanged;

        protected virtual void OnConnectedChanged()
        {
            ConnectedChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion
        
        public void Dispose()
        {
            // Detaches from the wheel so that its events no longer call into this control.
            _wheel.ConnectedChanged -= WheelOnConnectedChanged;
            _wheel.PositionChanged -= WheelOnPositionChanged;
        }
    }
}
