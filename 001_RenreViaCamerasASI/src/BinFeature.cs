/*
 * Exposes the camera's supported bin factors as a binning choice list, converting each factor to
 * its string form in the camera's order before handing the list to EnumFeature.
 */
using System.Collections.Generic;
using System.Linq;
using RenreVia.Base;
using RenreVia.Base.Features;
using AlvaRa.ASISDK.ObjectModel;

namespace RenreVia.Cameras.ASI
{
    class BinFeature : EnumFeature
    {
        public BinFeature(Camera camera) :
            base(
                ControlNames.Binning,
                GetAvailableBinningValues(camera)
            )
        {
        }

        private static List<string> GetAvailableBinningValues(Camera camera)
        {
            return
                camera.
                SupportedBinFactors.
                Select(x => x.ToString()).
                ToList();
        }
    }
}
