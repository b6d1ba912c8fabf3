/*
 * Exposes a camera property's automatic-mode switch as an IBoolSwitch, finding the
 * VCDSwitchProperty through the item's Auto element or directly in a given element, and deciding
 * once at construction whether it is usable.
 */
using RenreVia.Base;
using RenreVia.Base.PropertyControls;
using System;
using System.Linq;
using TIS.Imaging;

namespace RenreVia.Cameras.Dorrovan
{
    internal class AutoSwitch : IBoolSwitch
    {
        private readonly VCDSwitchProperty _switch;

        public AutoSwitch(VCDPropertyItem propertyItem)
        {
            _switch = propertyItem.FindElement(VCDGUIDs.VCDElement_Auto)?.OfType<VCDSwitchProperty>().FirstOrDefault();
            // Usable only when a switch was found, is available and is writable.
            Enabled = _switch != null && _switch.Available && !_switch.ReadOnly;
        }

        public AutoSwitch(VCDPropertyElement propertyItem)
        {
            _switch = propertyItem.OfType<VCDSwitchProperty>().FirstOrDefault();
            Enabled = _switch != null && _switch.Available && !_switch.ReadOnly;
        }

        public bool Value
        {
            get
            {
                try
                {
                    // When not Enabled this returns false without touching the switch, so a
                    // missing switch reads as off.
                    return Enabled && _switch.Switch;
                }
                catch (Exception ex)
                {
                    RenreVia.Base.Utilities.Logger.Warn(ex, "Getting Dorrovan Auto Value");
                    return false;
                }
            }
            set => _switch.Switch = value;
        }
        public bool Enabled { get; }
    }
}
