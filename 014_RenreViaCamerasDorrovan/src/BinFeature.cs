/*
 * Narrows the binning choices of an EnumFeature to the horizontal binning factors that the
 * camera's video format descriptions actually offer.
 */
using RenreVia.Base.Utilities;
using RenreVia.Base.Features;
using System;
using System.Linq;
using RenreVia.Base.PropertyControls;
using TIS.Imaging;

namespace RenreVia.Cameras.Dorrovan
{
    internal class BinFeature : EnumFeature
    {
        private readonly ICImagingControl _camera;

        public BinFeature(ICImagingControl camera, VCDPropertyItem propertyItem,
            Func<bool> availabilityPredicate = null) : 
            base(propertyItem, availabilityPredicate)
        {
            _camera = camera;
            var availableBins = _camera.VideoFormatDescs.Select(x => x.BinningFactorHorizontal.ToString()).Distinct()
                .ToList();
            // Keeps the base order; e.g. descriptions with factors 1, 2, 2 give "1","2", so base
            // values "1","2","4" become "1","2".
            _availableValues = _availableValues.Where(x => availableBins.Contains(x)).ToList();
        }
    }
}
