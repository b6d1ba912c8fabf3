/*
 * Integer property features: PGIntFeature reads and writes the property's valueA and PGIntFeatureB
 * its valueB. Otherwise the two are identical, taking their range from the info's min and max with
 * a step of 1.
 */
using System;
using RenreVia.Base.PropertyControls;
using FlyCapture2Managed;
using Logger = RenreVia.Base.Utilities.Logger;

namespace RenreVia.Cameras.PointGrey
{
    /// <summary>
    /// Feature implementation of PG camera properties
    /// </summary>
    internal class PGIntFeature : PGFeatureBase<long>, IIntFeature, IValueFeature<long>
    {
        /// <summary>
        /// Initialize runs in the constructor, so building the feature both queries and writes the
        /// camera.
        /// </summary>
        public PGIntFeature(RenreVia.Base.PropertyControls.PropertyName name, ManagedCameraBase cam, PropertyType propType, Func<bool> enableFunc = null) : base(name, cam, propType, enableFunc)
        {
            Initialize();
        }

        /// <summary>
        /// SetupMaxMinValue sets this to 1 on every Initialize, overriding any value set earlier.
        /// </summary>
        public long Step { get; set; }

        protected override void SetupMaxMinValue(CameraPropertyInfo info, CameraProperty prop)
        {
            Maximum = info.max;
            Minimum = info.min;
            // Goes through the base Value setter, so the current valueA is written back to the
            // camera.
            Value = prop.valueA;
            Step = 1;
        }

        protected override void ApplyValueToProperty(CameraProperty prop, long value)
        {
            prop.valueA = (uint) value;
        }
    }
    
    /// <summary>
    /// Feature implementation of PG camera properties
    /// </summary>
    internal class PGIntFeatureB : PGFeatureBase<long>, IIntFeature, IValueFeature<long>
    {
        public PGIntFeatureB(RenreVia.Base.PropertyControls.PropertyName name, ManagedCameraBase cam, PropertyType propType, Func<bool> enableFunc = null) : base(name, cam, propType, enableFunc)
        {
            Initialize();
        }

        public long Step { get; set; }

        protected override void SetupMaxMinValue(CameraPropertyInfo info, CameraProperty prop)
        {
            Maximum = info.max;
            Minimum = info.min;
            // Same write-back as PGIntFeature, but through valueB.
            Value = prop.valueB;
            Step = 1;
        }

        protected override void ApplyValueToProperty(CameraProperty prop, long value)
        {
            prop.valueB = (uint) value;
        }
    }
}
