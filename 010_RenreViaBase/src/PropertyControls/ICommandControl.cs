/*
 * Base for property controls that act as commands, running Execute like a button, rather than
 * holding a value. The value members of IBasePropertyControl are empty here, so CaptureControl's
 * state writers emit nothing for these controls and profile loading leaves them unchanged. They
 * never block profile saving, and they report "N/A" as their value. Subclasses raise Executed
 * through FireExecuted.
 */
using System;
using System.IO;

namespace RenreVia.Base.PropertyControls
{
    public abstract class ICommandControl : IBasePropertyControl
    {
        public abstract PropertyName Name { get; }

        public abstract void Execute(IntPtr parentWindowHandle);

        public abstract bool Available { get; }
        public abstract bool Enabled { get; }
        public abstract bool StopPreviewWhenChanging { get; }
        public abstract string ButtonText { get; }

        #region IBasePropertyControl Members
        public event EventHandler<CameraPropertyChangedEventArgs> Changed;
        public event EventHandler<EventArgs> Executed;

        public virtual CommonPropertyIDs Id => CommonPropertyIDs.Other;

        public virtual void Initialize()
        { }

        public void WriteValue(TextWriter tw)
        { }

        public void ReadValue(string value)
        { }

        public void Refresh()
        { }

        public void ApplyValue()
        { }

        public string ToolTip { get; set; }
        protected void FireExecuted()
        {
            // Passes null instead of EventArgs.Empty, so handlers must not dereference the event
            // arguments.
            Executed?.Invoke(this, null);
        }

        public virtual void SetEnabled(bool value)
        {
        }

        public bool DeviceIndependent => false;

        public virtual int LoadOrder => 0;
        public virtual string ValueAsString => "N/A";

        public string BlocksProfileSaving()
        {
            return null;
        }

        public virtual bool DisableWhileShowing => false;

        public abstract bool IsFromCamera { get; set; }

        #endregion
    }
}
