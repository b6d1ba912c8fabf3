/*
 * Wraps a factory that builds a WPF UserControl around a model object, giving a property control
 * with no stored value. It is always available and enabled, and its value reading, writing,
 * applying and refreshing are no-ops.
 */
using System;
using System.IO;
using System.Windows.Controls;

namespace RenreVia.Base.PropertyControls
{
    public class WPFPropertyControl : IWPFUIProvidingPropertyControl
    {
        private readonly Func<object, UserControl> _userControlFactory;
        /// <summary>
        /// Returns null so this control never blocks profile saving.
        /// </summary>
        public string BlocksProfileSaving() { return null; }
        public WPFPropertyControl(PropertyName name, Func<object, UserControl> userControlFactory, object model)
        {
            Name = name;
            Model = model;
            _userControlFactory = userControlFactory;
        }

        public PropertyName Name { get; }
        public object Model { get; }
        /// <summary>
        /// Settable, unlike Name and Model, so callers can assign a common id after construction.
        /// </summary>
        public CommonPropertyIDs Id { get; set; }

        public bool Available => true;

        public event EventHandler<CameraPropertyChangedEventArgs> Changed;

        public void Initialize()
        {
        }

        public virtual void WriteValue(TextWriter tw)
        {
        }

        public void ReadValue(string value)
        {
        }

        public void Refresh()
        {
        }


        public void ApplyValue()
        {
        }

        public bool StopPreviewWhenChanging => false;
        public string ToolTip => "";
        /// <summary>
        /// Calls the factory on each request, passing Model; uiProvider is not used.
        /// </summary>
        public UserControl GetUserControl(IUIProvider uiProvider)
        {
            return _userControlFactory(Model);
        }

        public bool Enabled => true;

        /// <summary>
        /// Has no effect; Enabled stays true.
        /// </summary>
        public void SetEnabled(bool value)
        {
        }

        public bool DeviceIndependent { get; set; }

        public virtual int LoadOrder => 0;

        public virtual string ValueAsString => null;
        public bool IsFromCamera { get; set; }
    }
}
