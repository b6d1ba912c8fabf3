/*
 * Adapts a focuser proxy to the property-control interface so a focuser can sit among the other
 * property controls. The name, value and user control come from the proxy, and the id is fixed to
 * Focus. The persistence, refresh and enable members do nothing.
 */
#region

using System;
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;
using System.IO;
using System.Windows.Controls;

#endregion

namespace RenreVia.Models
{
	public class FocuserUIControl : IWPFUIProvidingPropertyControl
    {
        private readonly IFocuserProxy _proxy;

        public FocuserUIControl(IFocuserProxy proxy)
        {
            _proxy = proxy;
        }
        
        public PropertyName Name => new PropertyName(_proxy.GetName());
        public CommonPropertyIDs Id => CommonPropertyIDs.Focus;

        public bool Available => true;

        public event EventHandler<CameraPropertyChangedEventArgs> Changed;
		/// <summary>
		/// Raises Changed with null event args, so handlers must not rely on the args.
		/// </summary>
		public void Initialize()
		{
			Changed?.Invoke(this, null);
		}

		public void WriteValue(TextWriter tw)
		{
            // no-op
        }

        public void ReadValue(string value)
		{
            // no-op
        }

        public void Refresh()
		{
            // no-op
        }

        public bool StopPreviewWhenChanging => false;

        public string ToolTip { get; set; }

        /// <summary>
        /// Ignores the UI provider it is given; the proxy builds its own control.
        /// </summary>
        public UserControl GetUserControl(IUIProvider uiProvider)
        {
            return _proxy.GetUserControl();
        }

		/// <summary>
		/// Reads and writes go straight to the proxy, with no caching and no Changed notification.
		/// </summary>
		public object Value
		{
            get => _proxy.Value;
            set => _proxy.Value = value;
		}

        public bool Enabled => true;
        public void ApplyValue() { }
        public void SetEnabled(bool value) { }
        public bool DeviceIndependent => true;
        public int LoadOrder => 0;
        /// <summary>
        /// Null when the proxy value is null.
        /// </summary>
        public string ValueAsString => Value?.ToString();
        public bool IsFromCamera { get; set; }
        public string BlocksProfileSaving() => null;
	}
}
