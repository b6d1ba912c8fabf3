using System.Collections.Generic;
using RenreVia.Base;
using RenreVia.Base.Features;
using RenreVia.Base.PropertyControls;
using RenreVia.Cameras.StarlightXpress;

namespace RenreVia.Cameras.User
{
    /// <summary>
    /// Cooler switch, "On" or "Off"; the camera's answer is read back.
    /// </summary>
    internal class CoolerOnOffFeature : FeatureBase, IEnumFeature
    {
        private const string On = "On";
        private const string Off = "Off";
        private readonly SXCamera _camera;

        public CoolerOnOffFeature(SXCamera camera) : base(ControlNames.Cooler)
        {
            _camera = camera;
        }

        public string Value
        {
            // Reads the camera every time, so a switch the camera refused shows here as unchanged.
            get => _camera.CoolerOn ? On : Off;
            // Only exactly "On" (case-sensitive) switches the cooler on; anything else, null
            // included, switches it off.
            set => _camera.CoolerOn = value == On;
        }

        public IEnumerable<string> GetAvailableValues()
        {
            return new[] { Off, On };
        }
    }
}
