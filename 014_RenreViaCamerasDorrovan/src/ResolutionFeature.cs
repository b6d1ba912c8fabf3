/*
 * Lists the resolutions the camera offers for the current frame type and binning factor, scaled up
 * to unbinned pixel sizes, and holds the chosen one as a plain string that the setter stores
 * without touching the camera.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using RenreVia.Base.Features;
using TIS.Imaging;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Cameras.Dorrovan
{
    internal sealed class ResolutionFeature : FeatureBase, IEnumFeature
    {
        private List<string> _values;
        private readonly ICImagingControl _camera;
        private readonly BinPropertyControl _binning;
        private string _value;

        public ResolutionFeature(ICImagingControl camera, BinPropertyControl binning)
            : base(RenreVia.Base.ControlNames.Resolution)
        {
            _camera = camera;
            _binning = binning;
            var videoFormat = _camera.VideoFormatCurrent;
            Refresh();
            // The binning value must parse as an integer; with no binning control the factor is 1,
            // and e.g. 640x480 at factor 2 gives "1280x960".
            var factor = int.Parse(_binning?.Value ?? "1");
            _value = $"{videoFormat.Width * factor}x{videoFormat.Height * factor}";
        }

        public string Value
        {
            get => _value;
            set => _value = value;
        }

        public IEnumerable<string> GetAvailableValues()
        {
            return _values;
        }

        public override void Refresh()
        {
            var binning = int.Parse(_binning?.Value ?? "1");
            var videoFormat = _camera.VideoFormatCurrent;
            var fourcc = videoFormat.FrameType.FourCC;
            // Picks the first description whose horizontal binning matches and whose name contains
            // the FourCC; First throws when none does.
            var desc = _camera.VideoFormatDescs.First(x => x.BinningFactorHorizontal == binning && x.Name.Contains(fourcc));

            _values =
                _camera.VideoFormats.Where(x => x.FrameType.FourCC == fourcc && desc.IsValidSize(x.Width, x.Height))
                    .Select(x => $"{x.Width * binning}x{x.Height * binning}").Distinct().ToList();
        }
    }
}
