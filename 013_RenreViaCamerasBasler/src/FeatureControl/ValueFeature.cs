/*
 * Adds typed range and value members to the shared feature base for numeric wrappers; the default
 * Refresh does nothing, so only wrappers that cache values need to override it.
 */
using System;
using PylonC.NET;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Cameras.Basler.FeatureControl
{
    internal abstract class ValueFeature<T> : FeatureBase, IValueFeature<T>
    {
        protected ValueFeature(PropertyName name, PYLON_DEVICE_HANDLE hDev, String featureName) : base(name, hDev,
            featureName)
        {
        }


        public abstract T Minimum { get; }

        public abstract T Maximum { get; }

        public abstract T Value { get; set; }

        public virtual void Refresh()
        {
        }
    }
}
