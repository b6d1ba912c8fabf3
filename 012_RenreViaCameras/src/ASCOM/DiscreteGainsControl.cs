/*
 * Presents an ASCOM camera's list of named gain settings as a discrete choice control, treating
 * the camera's Gain value as a position in that list. The constructor copies the usable gain names
 * once. After that, the Value property translates between a name and its position, reading and
 * writing the camera's Gain directly on each access. It raises Changed after a successful write.
 * Saving and loading go through PropertyUtils using this control's Value.
 */
namespace RenreVia.Cameras.ASCOM
{
    #region Using Directives

    using global::ASCOM.DeviceInterface;

    using RenreVia.Base;
    using RenreVia.Base.PropertyControls;

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows.Forms;

    #endregion

    internal class DiscreteGainsControl : IDiscreteValuePropertyControl
    {
        #region fields

        private readonly ICameraV2 _camera;

        /// <summary>
        /// Gain names in the order received; a name's position here is the number written to the
        /// camera's Gain.
        /// </summary>
        private readonly List<string> _values = new List<string>();

        #endregion

        #region constructor

        public DiscreteGainsControl(
            ICameraV2 camera, ArrayList gains)
        {
            _camera = camera;

            // Null entries and entries whose text is empty are skipped, so only the remaining
            // names take positions in the list.
            foreach (var gain in gains)
            {
                if (!string.IsNullOrEmpty(gain?.ToString()))
                {
                    _values.Add(gain.ToString());
                }
            }

            AvailableValuesChanged?.Invoke(this, null);
        }

        #endregion

        public PropertyName Name => ControlNames.Gain;

        public CommonPropertyIDs Id { get; } = CommonPropertyIDs.Gain;

        public bool Available => true;

        public event EventHandler<CameraPropertyChangedEventArgs> Changed;

        public void Initialize()
        {
        }

        public void WriteValue(TextWriter tw)
        {
            PropertyUtils.WriteValue(this, tw);
        }

        public void ReadValue(string value)
        {
            PropertyUtils.ReadValue(this, value);
        }

        public void Refresh()
        {
        }

        public void ApplyValue()
        {
        }

        public IEnumerable<string> AvailableValues
        {
            get { return _values; }
        }

        public event EventHandler<EventArgs> AvailableValuesChanged;

        public string Value
        {
            // The camera's current Gain is used as an index into the names; for example, names
            // {"Low", "High"} with a camera Gain of 1 give "High".
            get { return _values[_camera.Gain]; }

            set
            {
                // IndexOf returns -1 for an unknown name, and the cast to short keeps it as -1.
                var i = (short)_values.IndexOf(value);
                // Nothing is written or raised when the name is unknown or already selected; with
                // Gain 1, setting "Low" gives i = 0 and continues.
                if (i == -1 || i == _camera.Gain)
                {
                    return;
                }

                // The event carries the old and new positions, and the old one is read before the
                // camera is changed.
                var change = new CameraPropertyChangedEventArgs(_camera.Gain, i);

                _camera.Gain = i;

                Changed?.Invoke(this, change);
            }
        }

        public bool HasProperties => false;

        public void ShowProperties(IWin32Window parentWindow)
        {
            throw new NotImplementedException();
        }

        public bool StopPreviewWhenChanging => false;

        public string ToolTip { get; set; }

        public virtual bool ManualAvailable => true;

        public virtual bool AutoAvailable => false;

        public virtual bool Automatic
        {
            get => false;

            set
            {
                AutoChanged?.Invoke(this, null);
                throw new NotImplementedException();
            }
        }

        public event EventHandler<EventArgs> AutoChanged;

        public string PropertiesButtonText { get; set; }

        public bool Enabled => true;

        public bool CanAddNewValues => false;

        public void SetEnabled(bool value)
        {
            throw new NotImplementedException();
        }

        public bool DeviceIndependent => false;

        public virtual int LoadOrder => default(int);

        /// <summary>
        /// Saving writes the selected gain name, not its position.
        /// </summary>
        public virtual string ValueAsString => Value;

        public bool IsFromCamera { get; set; }

        public string BlocksProfileSaving() => null;
    }
}
