/*
 * Turns off centring on both axes, then sets the RemoveLimits flag for each parameter the camera's
 * selector lists. Each feature is written only when it is present and writable, so a camera that
 * lacks them is left unchanged.
 */
namespace RenreVia.Cameras.Basler
{
    class RangeUnlocker
    {
        private readonly FeatureControl.BoolFeature _limitRemover;
        private readonly FeatureControl.EnumFeature _paramSelector;
        private readonly FeatureControl.BoolFeature _centerX;
        private readonly FeatureControl.BoolFeature _centerY;

        public RangeUnlocker(FeatureControl.FeatureFactory ff)
        {
            _paramSelector = ff.BuildEnumFeature(RenreVia.Base.ControlNames.Dummy, FeatureControl.EnumFeatureIds.ParameterSelector);
            _limitRemover  = ff.BuildBoolFeature(RenreVia.Base.ControlNames.Dummy, FeatureControl.BoolFeatureIds.RemoveLimits);
            _centerX = ff.BuildBoolFeature(RenreVia.Base.ControlNames.Dummy, FeatureControl.BoolFeatureIds.CenterX);
            _centerY = ff.BuildBoolFeature(RenreVia.Base.ControlNames.Dummy, FeatureControl.BoolFeatureIds.CenterY);
        }

        public void Execute()
        {
            if (_centerX != null && _centerX.IsAvailable && _centerX.IsWritable)
            {
                _centerX.Value = false;
            }
            if (_centerY != null && _centerY.IsAvailable && _centerY.IsWritable)
            {
                _centerY.Value = false;
            }
            if (_paramSelector != null && _limitRemover != null
                && _paramSelector.IsImplemented
                && _paramSelector.IsAvailable
                && _paramSelector.IsWritable)
            {
                // The selector picks which parameter the flag applies to, so the flag is written
                // once per selected value. Three listed parameters mean three selector writes and
                // up to three flag writes, and the selector is left on the last value.
                foreach (var paramString in _paramSelector.GetAvailableValues())
                {
                    _paramSelector.Value = paramString;
                    if (_limitRemover.IsImplemented 
                        && _limitRemover.IsAvailable
                        && _limitRemover.IsWritable)
                    {
                        _limitRemover.Value = true;
                    }
                }
            }
        }
    }
}
