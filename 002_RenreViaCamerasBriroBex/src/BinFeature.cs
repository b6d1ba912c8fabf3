/*
 * Offers two binning choices, 1x1 and 2x2, as an enumerated feature. The camera proxy reads the
 * chosen string to pick the resolution mode.
 */
using System.Collections.Generic;
using RenreVia;
using RenreVia.Base;
using RenreVia.Base.Features;

namespace RenreVia.Cameras.BriroBex
{
    internal class BinFeature :  EnumFeature
    {
        public BinFeature() : base(ControlNames.Binning, GetAvailableBinningValues())
        {
        }

        private static IEnumerable<string> GetAvailableBinningValues()
        {
            yield return "1x1";
            yield return "2x2";
        }
    }
}
