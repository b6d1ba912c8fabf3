/*
 * Base class for controls that guide a mount through a camera's ST4 port. Subclasses supply
 * availability, enablement, GuideOn and GuideOff. Every other member is fixed: the control holds
 * no value, so reading, writing, applying and refreshing do nothing. ValueAsString reports "N/A",
 * and profile saving is never blocked.
 */
using System;
using System.IO;
using RenreVia.Base.Interfaces;

namespace RenreVia.Base.PropertyControls
{
    public abstract class ST4ControlBase : IST4GuideControl
    {
        public PropertyName Name { get; } = ControlNames.ST4Guiding;

        public abstract bool Available { get; }

        public abstract bool Enabled { get; }

        public CommonPropertyIDs Id
        {
            get { return CommonPropertyIDs.ST4; }
        }

        public void ApplyValue()
        {
            
        }

        public bool StopPreviewWhenChanging
        {
            get { return false; }
        }

        public string ToolTip
        {
            get { return "Control the mount via the Camera ST4 port"; }
        }

        /// <summary>
        /// Raised only when a subclass calls OnChanged; nothing in this class raises it by itself.
        /// </summary>
        public virtual event EventHandler<CameraPropertyChangedEventArgs> Changed;

        public void Initialize() { }

        public void ReadValue(string value) { }

        public void Refresh() { }

        public void WriteValue(TextWriter tw) { }

        /// <summary>
        /// A no-op: Enabled is decided by the subclass, not set from outside.
        /// </summary>
        public void SetEnabled(bool value)
        {
        }

        protected virtual void OnChanged(CameraPropertyChangedEventArgs e)
        {
            Changed?.Invoke(this, e);
        }

        #region IMountPropertyControl Members

        /// <summary>
        /// Starts guiding in the given direction for the given duration; GuideOff stops it.
        /// </summary>
        public abstract void GuideOn(GuideDirection direction, int duration);
        public abstract void GuideOff();

        #endregion


        public bool DeviceIndependent
        {
            get
            {
                return false;
            }
        }

        public virtual int LoadOrder
        {
            get
            {
                return 0;
            }
        }

        public virtual string ValueAsString
        {
            get
            {
                return "N/A";
            }
        }
        public bool IsFromCamera { get; set; }

        /// <summary>
        /// Returns null so this control never prevents a profile from being saved.
        /// </summary>
        public string BlocksProfileSaving() { return null; }
    }
}
