/*
 * Carries a changed camera property's previous and new value as untyped objects, stored exactly as
 * passed.
 */
using System;

namespace RenreVia.Base.PropertyControls
{
    public class CameraPropertyChangedEventArgs : EventArgs
    {
        public object OldValue { get; }
        public object NewValue { get; }

        public CameraPropertyChangedEventArgs(object oldValue, object newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }
    }
}
