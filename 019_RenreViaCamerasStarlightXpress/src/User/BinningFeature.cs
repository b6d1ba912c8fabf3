using System.Collections.Generic;
using RenreVia.Base;
using RenreVia.Base.Features;
using RenreVia.Base.PropertyControls;
using RenreVia.Cameras.StarlightXpress;

namespace RenreVia.Cameras.User
{
    /// <summary>
    /// Hardware binning as "XxY" (1x1 to 4x4, plus 1x2 and 2x1), passed to the camera's readout.
    /// </summary>
    internal class BinningFeature : FeatureBase, IEnumFeature
    {
        /// <summary>
        /// Binning is kept in the camera object only; the getter reads it back from there.
        /// </summary>
        private readonly SXCamera _camera;

        public BinningFeature(SXCamera camera) : base(ControlNames.Binning)
        {
            _camera = camera;
        }

        public string Value
        {
            get => $"{_camera.BinX}x{_camera.BinY}";
            set
            {
                var size = ParseResolution(value);
                // A value that does not parse is ignored, and the binning stays as it was.
                if (size == null)
                    return;
                _camera.BinX = size.Value.Width;
                _camera.BinY = size.Value.Height;
            }
        }

        public IEnumerable<string> GetAvailableValues()
        {
            // The setter does not check this list, so a parsed value outside it still reaches the
            // camera.
            return new[] { "1x1", "2x2", "3x3", "4x4", "1x2", "2x1" };
        }
    }
}
