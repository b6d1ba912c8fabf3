// Stands in for TIS.Imaging.VCDGUIDs: the identifiers of VCD items and elements. The stand-in
// derives each from its name (a name-based GUID), so they are distinct and stable here only.
using System;
using System.Security.Cryptography;
using System.Text;

namespace TIS.Imaging
{
    public static class VCDGUIDs
    {
        public static readonly Guid VCDElement_Auto = FromName("VCDElement_Auto");
        public static readonly Guid VCDElement_PartialScanAutoCenter = FromName("VCDElement_PartialScanAutoCenter");
        public static readonly Guid VCDElement_PartialScanOffsetX = FromName("VCDElement_PartialScanOffsetX");
        public static readonly Guid VCDElement_PartialScanOffsetY = FromName("VCDElement_PartialScanOffsetY");
        public static readonly Guid VCDElement_Value = FromName("VCDElement_Value");
        public static readonly Guid VCDElement_WhiteBalanceBlue = FromName("VCDElement_WhiteBalanceBlue");
        public static readonly Guid VCDElement_WhiteBalanceGreen = FromName("VCDElement_WhiteBalanceGreen");
        public static readonly Guid VCDElement_WhiteBalanceRed = FromName("VCDElement_WhiteBalanceRed");
        public static readonly Guid VCDID_BacklightCompensation = FromName("VCDID_BacklightCompensation");
        public static readonly Guid VCDID_Brightness = FromName("VCDID_Brightness");
        public static readonly Guid VCDID_ColorEnable = FromName("VCDID_ColorEnable");
        public static readonly Guid VCDID_ColorEnhancement = FromName("VCDID_ColorEnhancement");
        public static readonly Guid VCDID_Contrast = FromName("VCDID_Contrast");
        public static readonly Guid VCDID_Denoise = FromName("VCDID_Denoise");
        public static readonly Guid VCDID_Exposure = FromName("VCDID_Exposure");
        public static readonly Guid VCDID_Focus = FromName("VCDID_Focus");
        public static readonly Guid VCDID_Gain = FromName("VCDID_Gain");
        public static readonly Guid VCDID_Gamma = FromName("VCDID_Gamma");
        public static readonly Guid VCDID_Highlightreduction = FromName("VCDID_Highlightreduction");
        public static readonly Guid VCDID_Hue = FromName("VCDID_Hue");
        public static readonly Guid VCDID_IRCutFilter = FromName("VCDID_IRCutFilter");
        public static readonly Guid VCDID_Iris = FromName("VCDID_Iris");
        public static readonly Guid VCDID_Pan = FromName("VCDID_Pan");
        public static readonly Guid VCDID_PartialScanOffset = FromName("VCDID_PartialScanOffset");
        public static readonly Guid VCDID_Roll = FromName("VCDID_Roll");
        public static readonly Guid VCDID_Saturation = FromName("VCDID_Saturation");
        public static readonly Guid VCDID_Sharpness = FromName("VCDID_Sharpness");
        public static readonly Guid VCDID_Tilt = FromName("VCDID_Tilt");
        public static readonly Guid VCDID_WhiteBalance = FromName("VCDID_WhiteBalance");
        public static readonly Guid VCDID_Zoom = FromName("VCDID_Zoom");

        private static Guid FromName(string name)
        {
            using (var md5 = MD5.Create())
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes("TIS.Imaging.VCDGUIDs." + name)));
        }
    }
}
