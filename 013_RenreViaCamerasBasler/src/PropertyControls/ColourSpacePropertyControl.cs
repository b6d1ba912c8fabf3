/*
 * Adapts the camera's pixel-format enum feature to the colour-space interface. The base class
 * supplies the raw enum entries and the current Value. The list offered to callers drops every
 * entry whose bit depth is unknown. The helper methods turn the current Value string into bit
 * depth, byte size, mono or Bayer layout, and packing, each through its own fixed switch table. A
 * new format must therefore be added to every table that should recognise it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RenreVia.Base;
using RenreVia.Base.PropertyControls;
using RenreVia.Cameras.Basler.FeatureControl;
using RenreVia.Interfaces;

namespace RenreVia.Cameras.Basler.PropertyControls
{
    internal class ColourSpacePropertyControl : DiscreteValuePropertyControl, IColourSpace
    {
        /// <summary>
        /// Id is set after the base constructor runs, so the control identifies itself as the
        /// common colour-space property.
        /// </summary>
        public ColourSpacePropertyControl(EnumFeature mainFeature, IPreviewControl previewControl) : base(mainFeature, previewControl, true)
        {
            Id = CommonPropertyIDs.ColourSpace;
        }
        
        public override IEnumerable<string> AvalailableValues
        {
            get
            {
                // Each entry is filtered through GetBitsPerPixel, which logs a warning for every
                // unknown name, so each read of this list can log again.
                return base.AvalailableValues.Where(s => GetBitsPerPixel(s) > 0).ToList();
            }
        }

        public int GetBitsPerPixel()
        {
            return GetBitsPerPixel(Value);
        }

        /// <summary>
        /// Maps a pixel-format name to its bit depth, and packed 12-bit names count as 12, so
        /// "BayerRG12Packed" gives 12. Unknown names give -1 after a warning.
        /// </summary>
        private static int GetBitsPerPixel(string colourEnumValue)
        {
            switch (colourEnumValue)
            {
                    case "Mono8" :
                    case "BayerGR8" :
                    case "BayerRG8" :
                    case "BayerGB8" :
                    case "BayerBG8" :
                    return 8;

                    case "Mono10":
                    case "BayerGR10":
                    case "BayerRG10":
                    case "BayerGB10":
                    case "BayerBG10":
                    return 10;

                    case "Mono12":
                    case "Mono12Packed":
                    case "BayerGR12Packed":
                    case "BayerRG12Packed":
                    case "BayerGB12Packed":
                    case "BayerBG12Packed":
                    case "BayerGR12":
                    case "BayerRG12":
                    case "BayerGB12":
                    case "BayerBG12":
                    return 12;

                    case "Mono16":
                    case "BayerGR16":
                    case "BayerRG16":
                    case "BayerGB16":
                    case "BayerBG16":
                    return 16;

                default:
                    Tracer.Trace(LogLevel.Warning, "Discarding basler colour space : " + colourEnumValue + " because we don't know how to handle it :(");
                    return -1;
            }
        }

        /// <summary>
        /// Only the mono or Bayer phase is decided here, not the depth. A Value outside the table,
        /// such as "Mono10Packed", throws InvalidOperationException.
        /// </summary>
        public ColourSpaceId GetColorSpaceId()
        {
            switch (Value)
            {
                case "Mono8":
                case "Mono10":
                case "Mono12":
                case "Mono16":
                case "Mono12Packed":
                    return ColourSpaceId.MonoArray;
                case "BayerGR8":
                case "BayerGR12":
                case "BayerGR10":
                case "BayerGR16":
                case "BayerGR12Packed":
                    return ColourSpaceId.BayerGR;
                case "BayerRG8":
                case "BayerRG12":
                case "BayerRG10":
                case "BayerRG16":
                case "BayerRG12Packed":
                    return ColourSpaceId.BayerRG;
                case "BayerGB8":
                case "BayerGB12":
                case "BayerGB10":
                case "BayerGB16":
                case "BayerGB12Packed":
                    return ColourSpaceId.BayerGB;
                case "BayerBG8":
                case "BayerBG12":
                case "BayerBG10":
                case "BayerBG16":
                case "BayerBG12Packed":
                    return ColourSpaceId.BayerBG;
                default:
                    throw new InvalidOperationException("Colour space not supported for capture yet");
            }
        }

        public bool IsPacked()
        {
            switch (Value)
            {
                case "Mono10Packed":
                case "Mono12Packed":
                case "BayerGR12Packed":
                case "BayerRG12Packed":
                case "BayerGB12Packed":
                case "BayerBG12Packed":
                    return true;
                default:
                    return false;
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        public int GetColorPlanes()
        {
            // Mono and Bayer formats both carry a single plane, so the count is fixed at 1.
            return 1;
        }
        
        /// <summary>
        /// Any depth above 8 bits takes two bytes, so "Mono12" gives 2 and "Mono8" gives 1.
        /// </summary>
        public int GetBytesPerPixel()
        {
            return GetBitsPerPixel() <= 8 ? 1 : 2;
        }
        
        public override bool StopPreviewWhenChanging
        {
            get
            {
                // Returns true when the feature is unavailable or not writable, and false when no
                // feature exists.
                if(_mainFeature  == null)
                {
                    return false;
                }
                return !_mainFeature.IsAvailable || !_mainFeature.IsWritable;
            }
        }
    }
}
