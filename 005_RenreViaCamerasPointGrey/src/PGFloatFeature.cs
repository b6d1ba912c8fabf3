/*
 * Absolute-mode property feature whose range comes from absMin and absMax and whose value comes
 * from absValue, initialized at construction.
 */
using System;
using RenreVia.Base.PropertyControls;
using FlyCapture2Managed;
using Logger = RenreVia.Base.Utilities.Logger;

namespace RenreVia.Cameras.PointGrey
{
    internal sealed class PGFloatFeature : PGFeatureBase<double>, IDoubleFeature, IValueFeature<double>
    {
        public PGFloatFeature(RenreVia.Base.PropertyControls.PropertyName name, ManagedCameraBase cam, PropertyType propType, Func<bool> enableFunc = null) : base(name, cam, propType, enableFunc)
        {
            Initialize();
        }

        protected override void SetupMaxMinValue(CameraPropertyInfo info, CameraProperty prop)
        {
            Minimum = info.absMin;
            Maximum = info.absMax;
            // Assigning Value writes this reading back to the camera.
            Value = prop.absValue;
        }

        protected override void ApplyValueToProperty(CameraProperty prop, double value)
        {
            // Narrowed to float for absValue, so precision beyond float is lost.
            prop.absValue = (float)value;
        }
    }
}
