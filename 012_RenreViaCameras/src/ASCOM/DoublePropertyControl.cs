/*
 * Holds a double-valued property purely in memory, with no device behind it, so callers set its
 * name, id, range and default themselves. Value raises Changed only when the new value differs
 * from the stored one. Text conversion, saving and loading are handed to shared helpers.
 */
namespace RenreVia.Cameras.ASCOM
{
    #region Using Directives

    using RenreVia.Base;
    using RenreVia.Base.PropertyControls;

    using System;
    using System.IO;

    #endregion

    internal class DoublePropertyControl : IDoublePropertyControl
    {
        #region fields

        private double _value;

        #endregion

        public bool Logarithmic { get; set; }

        public double DisplayScaling => 1;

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

        /// <summary>
        /// Minimum, Maximum and Default are only reported; the Value setter stores any number
        /// without checking it against them.
        /// </summary>
        public double Minimum { get; set; }

        public double Maximum { get; set; }

        public double Default { get; set; }

        public double Value
        {
            get => _value;

            set
            {
                // The old and new values are captured before the store; when they are equal, the
                // args are built but no event is raised.
                var change = new CameraPropertyChangedEventArgs(_value, value);

                // This is an exact comparison, so 0.1 + 0.2 differs from 0.3 as a double and
                // counts as a change.
                if (value != _value)
                {
                    _value = value;
                    Changed?.Invoke(this, change);
                }
            }
        }

        public string ToolTip => null;

        /// <summary>
        /// Display text comes from the shared GetValueText helper.
        /// </summary>
        public string ValueText => Value.GetValueText();

        public double? TryParse(string text)
        {
            // Returns null rather than throwing when the helper cannot parse the text.
            return text.ParseDouble();
        }

        public event EventHandler<CameraPropertyChangedEventArgs> Changed;

        public PropertyName Name { get; set; }

        public CommonPropertyIDs Id { get; set; }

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

        public bool StopPreviewWhenChanging { get; protected set; }

        public bool Available { get; } = true;

        public event EventHandler<EventArgs> AutoChanged;

        public bool Enabled => true;

        public void SetEnabled(bool value)
        {
            throw new NotImplementedException();
        }

        public bool DeviceIndependent => false;

        public virtual int LoadOrder => default(int);

        /// <summary>
        /// Unlike ValueText, this uses plain ToString, which follows the current culture.
        /// </summary>
        public string ValueAsString => Value.ToString();

        public bool IsFromCamera { get; set; }

        public string BlocksProfileSaving() => null;
    }
}
