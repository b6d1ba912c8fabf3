/*
 * Names the changed control; CaptureControl sets Control to the control that raised the change.
 */
using System;

namespace RenreVia.Base.PropertyControls
{
    public class ControlChangedEventArgs : EventArgs
    {
        public object Control;
    }
}
