/*
 * A simple on/off feature, starting off by default, whose availability callers can switch through
 * SetAvailable.
 */
namespace RenreVia.Cameras.QHY
{
    internal class StillModeFeature : Base.Features.SimpleOnOffFeature
    {
        public StillModeFeature(Base.PropertyControls.PropertyName name, bool initialValue = false) : base(name, initialValue) {}

        public void SetAvailable(bool value) { IsAvailable = value; }
    }
}
