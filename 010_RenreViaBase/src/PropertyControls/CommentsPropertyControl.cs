/*
 * Holds free-text notes as a property control that works without a camera. The text lives only in
 * this control's field, not in the StringFeature given to the base, and it is saved and restored
 * through PropertyUtils.
 */
using System.IO;
using RenreVia.Base.Features;
using RenreVia.Base.Interfaces;

namespace RenreVia.Base.PropertyControls
{
    public class CommentsPropertyControl : BasePropertyControl<string, StringFeature>, IStringPropertyControl
    {
        private string _value;

        public CommentsPropertyControl(IPreviewControl previewControl)
            : base(ControlNames.Notes, new StringFeature(ControlNames.Notes), previewControl)
        { }

        public override bool DeviceIndependent => true;

        public override string Value
        {
            get
            {
                return _value;
            }
            set
            {
                // Setting the same text again returns before any change event, so listeners hear
                // only real edits.
                if (value == _value) return;
                var old = _value;
                _value = value;
                //inform the world
                SendChangedEvent(new CameraPropertyChangedEventArgs(old, value));
            }
        }

        public override void WriteValue(TextWriter tw)
        {
            PropertyUtils.WriteValue(this, tw);
        }

        public override void ReadValue(string s)
        {
            PropertyUtils.ReadValue(this, s);
        }

        public override bool StopPreviewWhenChanging => false;
    }
}
