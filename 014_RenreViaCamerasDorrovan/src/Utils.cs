/*
 * Turns imaging property GUIDs into the program's control names. Fifteen known GUIDs each map to a
 * fixed ControlNames entry, and any other GUID falls back to a name built from the item's or
 * element's own Name.
 */
using RenreVia.Base.PropertyControls;
using RenreVia.Base;
using TIS.Imaging;

namespace RenreVia.Cameras.Dorrovan
{
    internal class Utils
    {
        public static PropertyName GetPropertyName(VCDPropertyItem item)
        {
            // The item overload looks up ItemGUID and falls back to the item's Name when the
            // lookup gives null.
            return GetPropertyName(item.ItemGUID) ?? new PropertyName(item.Name);
        }

        /// <summary>
        /// Checks both element GUIDs and item IDs in one chain, so either public overload can match
        /// either kind.
        /// </summary>
        private static PropertyName GetPropertyName(System.Guid guid)
        {
            if (guid == VCDGUIDs.VCDElement_WhiteBalanceBlue)
            {
                return ControlNames.WBBlue;
            }
            if (guid == VCDGUIDs.VCDElement_WhiteBalanceRed)
            {
                return ControlNames.WBRed;
            }
            if (guid == VCDGUIDs.VCDElement_WhiteBalanceGreen)
            {
                return ControlNames.WBGreen;
            }
            if (guid == VCDGUIDs.VCDID_Brightness)
            {
                return ControlNames.Brightness;
            }
            if (guid == VCDGUIDs.VCDID_BacklightCompensation)
            {
                return ControlNames.BacklightCompensation;
            }
            if (guid == VCDGUIDs.VCDID_ColorEnable)
            {
                return ControlNames.ColourEnable;
            }
            if (guid == VCDGUIDs.VCDID_Contrast)
            {
                return ControlNames.Contrast;
            }
            if (guid == VCDGUIDs.VCDID_Exposure)
            {
                return ControlNames.Exposure;
            }
            if (guid == VCDGUIDs.VCDID_Gain)
            {
                return ControlNames.Gain;
            }
            if (guid == VCDGUIDs.VCDID_Gamma)
            {
                return ControlNames.Gamma;
            }
            if (guid == VCDGUIDs.VCDID_Hue)
            {
                return ControlNames.Hue;
            }
            if (guid == VCDGUIDs.VCDID_Saturation)
            {
                return ControlNames.Saturation;
            }
            if (guid == VCDGUIDs.VCDID_Sharpness)
            {
                return ControlNames.Sharpness;
            }
            if (guid == VCDGUIDs.VCDID_WhiteBalance)
            {
                return ControlNames.WhiteBalance;
            }
            if (guid == VCDGUIDs.VCDID_Zoom)
            {
                return ControlNames.Zoom;
            }

            // Null marks an unknown GUID so that callers use the reported name instead.
            return null;
        }

        public static PropertyName GetPropertyName(VCDPropertyElement item)
        {
            PropertyName name = GetPropertyName(item.ElementGUID);

            // ReferenceEquals tests for null by reference only, so any equality operator defined
            // on PropertyName plays no part.
            if (!ReferenceEquals(name, null))
                return name;

            return new PropertyName(item.Name);
        }
    }
}
