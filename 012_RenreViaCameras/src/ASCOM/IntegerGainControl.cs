/*
 * Exposes an ASCOM camera's gain as a whole-number control between fixed bounds given by the
 * caller. Value reads and writes the camera's Gain on every access instead of keeping its own
 * copy, and raises Changed after a write that alters it. The gain present at construction becomes
 * the Default. Saving and loading go through PropertyUtils.
 */
namespace RenreVia.Cameras.ASCOM
{
    #region Using Directives

    using global::ASCOM.DeviceInterface;

    using RenreVia.Base;
    using RenreVia.Base.PropertyControls;

    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;

    #endregion

    internal class IntegerGainControl : IDoublePropertyControl
    {
        private readonly ICameraV2 _camera;

        /// <summary>
        /// These bounds are only reported through Minimum and Maximum; the Value setter does not
        /// check against them.
        /// </summary>
        private readonly short _min;

        private readonly short _max;

        public IntegerGainControl(
            ICameraV2 camera, short min, short max)
        {
            _camera = camera;
            _min = min;
            _max = max;
            // Default is a snapshot of the camera's gain at construction and does not follow later
            // changes.
            Default = camera.Gain;
        }

        public PropertyName Name => ControlNames.Gain;

        public CommonPropertyIDs Id { get; } = CommonPropertyIDs.Gain;

        public bool Available { get; } = true;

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

        public bool StopPreviewWhenChanging => false;

        public bool ManualAvailable => true;

        public bool AutoAvailable => false;

        public bool Automatic
        {
            get => false;

            set
            {
                AutoChanged?.Invoke(this, null);
                throw new NotImplementedException();
            }
        }

        public double Minimum => _min;

        public double Maximum => _max;

        public double Default { get; }

        public double Value
        {
            get => _camera.Gain;

            set
            {
                // The short gain is widened to double for this comparison, so nothing is written
                // when the requested value already matches.
                if (_camera.Gain != value)
                {
                    // The old value is read from the camera before the write below replaces it.
                    var change = new CameraPropertyChangedEventArgs(
                        _camera.Gain, value);

                    // The cast drops any fractional part, so a requested 12.7 is written to the
                    // camera as 12.
                    _camera.Gain = (short)value;

                    Changed?.Invoke(this, change);
                }
            }
        }

        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        public int Step => 1;

        public string ToolTip => null;

        public string ValueText => Value.ToString();

        public double? TryParse(string text)
        {
            // Parsing as an integer limits text input to whole gains; unparsable text gives null.
            return text.ParseInt();
        }

        public event EventHandler<EventArgs> AutoChanged;

        public bool Enabled => true;

        public void SetEnabled(bool value)
        {
            throw new NotImplementedException();
        }

        public bool DeviceIndependent => false;

        public int LoadOrder => default(int);

        public string ValueAsString => Value.ToString();

        public bool IsFromCamera { get; set; }

        public string BlocksProfileSaving() => null;

        public bool Logarithmic { get; set; }

        public double DisplayScaling => 1;
    }
}
