/*
 * Exposes a camera's pixel-format setting as both a selectable property control and a colour-space
 * description. Every control member is forwarded to a thread proxy built around the raw control.
 * The selected format string is also cached locally. Plane count, colour-space id, name and bytes
 * per pixel are all derived from that cached string: "MONO8" or "Y800" means one plane, and any
 * other value means three.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Cameras.DS3
{
    internal class ProxyColourSpaceControl : IColourSpaceControl
    {
        /// <summary>
        /// Every forwarded call goes through this thread-proxy wrapper rather than the raw control
        /// passed to the constructor.
        /// </summary>
        private readonly IDiscreteValuePropertyControl _impl;
        /// <summary>
        /// Cached format string that all the colour-space properties read. It changes only in the
        /// constructor, in Refresh and in the Value setter, so ReadValue leaves it as it was until
        /// Refresh runs.
        /// </summary>
        private string _value;

        public ProxyColourSpaceControl(IDiscreteValuePropertyControl rawColourControl)
        {
            _impl = new DiscretePropertyControlThreadProxy(rawColourControl);
            // Seeds the cache so ColorPlanes is meaningful before any Refresh.
            _value = _impl.Value;
        }

        // Proxy all IBasePropertyControl methods and properties
        public PropertyName Name => _impl.Name;
        public CommonPropertyIDs Id => _impl.Id;
        public bool Available => _impl.Available;
        public event EventHandler<CameraPropertyChangedEventArgs> Changed
        {
            add => _impl.Changed += value;
            remove => _impl.Changed -= value;
        }
        public void Initialize() => _impl.Initialize();

        public void ReadValue(string value)
        {
            _impl.ReadValue(value);
        }

        public void Refresh()
        {
            _impl.Refresh();
            // Re-read after refreshing so the derived colour-space properties follow the device's
            // current format.
            _value = _impl.Value;
        }

        public void ApplyValue()
        {
            _impl.ApplyValue();
        }

        public bool StopPreviewWhenChanging => _impl.StopPreviewWhenChanging;
        public string ToolTip => _impl.ToolTip;
        public bool Enabled => _impl.Enabled;
        public void WriteValue(TextWriter tw)
        {
            _impl.WriteValue(tw);
        }

        // Proxy all IAutoCapable methods and properties
        public bool ManualAvailable => _impl.ManualAvailable;
        public bool AutoAvailable => _impl.AutoAvailable;
        public bool Automatic { get => _impl.Automatic; set => _impl.Automatic = value; }
        public event EventHandler<EventArgs> AutoChanged
        {
            add => _impl.AutoChanged += value;
            remove => _impl.AutoChanged -= value;
        }

        public IEnumerable<string> AvailableValues => _impl.AvailableValues;
        public event EventHandler<EventArgs> AvailableValuesChanged
        {
            add => _impl.AvailableValuesChanged += value;
            remove => _impl.AvailableValuesChanged -= value;
        }
        public string Value
        {
            get => _value;
            // Sets the cache before forwarding, so the colour-space properties change at once even
            // while the proxied write is pending.
            set { _value = value; _impl.Value = value; }
        }

        // Proxy all properties of IValuePropertyControl
        public bool HasProperties => _impl.HasProperties;
        public string PropertiesButtonText => _impl.PropertiesButtonText;
        public void ShowProperties(IWin32Window parentWindow)
        {
            _impl.ShowProperties(parentWindow);
        }

        public bool CanAddNewValues => _impl.CanAddNewValues;

        public ColourSpaceId ColourSpaceId => ColorPlanes == 1 ? ColourSpaceId.Bayer_Unknown : ColourSpaceId.RGB;
        public int BytesPerPixel => ColorPlanes;
        public int BytesPerPixelElement => 1;
        /// <summary>
        /// For example, "Y800" gives 1, so BytesPerPixel is 1, ColourSpaceId is Bayer_Unknown and
        /// ColourSpaceName is "MONO8". "RGB24", an unknown string or null falls to 3, RGB.
        /// </summary>
        public int ColorPlanes
        {
            get
            {
                switch (_value)
                {
                    case "MONO8":
                    case "Y800":
                        return 1;
                    case "RGB24":
                        return 3;
                    default:
                        return 3;                        
                }
            }
        }
        public bool IsPacked => false;
        public int BitDepth => 8;
        public int EffectiveBitDepth => 8;

        /// <summary>
        /// Returns this same instance, so later changes to Value show through the returned object.
        /// </summary>
        public IColourSpace GetCurrentColourSpace()
        {
            return this;
        }

        public void SetEnabled(bool value)
        {
            _impl.SetEnabled(value);
        }

        /// <summary>
        /// Works only from the given string, not from the cache or the camera, and builds a new
        /// object each call. Its arguments match what this control's own properties report for the
        /// same string.
        /// </summary>
        public IColourSpace GetColourSpaceFor(string value)
        {
            switch (value)
            {
                case "MONO8":
                case "Y800":
                    return new ColourSpace(ColourSpaceId.Bayer_Unknown, "MONO8", 1, 1, false, 8);
                case "RGB24":
                    return new ColourSpace(ColourSpaceId.RGB, "RGB24", 3, 3, false, 8);
                default:
                    return new ColourSpace(ColourSpaceId.RGB, "RGB24", 3, 3, false, 8);
            }
        }

        public bool DeviceIndependent => false;
        public int LoadOrder => _impl.LoadOrder;
        public string ValueAsString => Value;
        /// <summary>
        /// Normalises "Y800" to "MONO8", so only two names are ever reported.
        /// </summary>
        public string ColourSpaceName => ColorPlanes == 1 ? "MONO8" : "RGB24";
        public bool IsFromCamera { get => _impl.IsFromCamera; set => _impl.IsFromCamera = value; }
        public string BlocksProfileSaving() => _impl.BlocksProfileSaving();
    }
}
