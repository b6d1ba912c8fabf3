/*
 * Wraps one boolean camera feature with no cached copy, so each get or set goes straight to the
 * device; device errors come back as InvalidOperationException on read or ArgumentException on
 * write, both naming the feature.
 */
using System;
using PylonC.NET;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Cameras.Basler.FeatureControl
{
    internal class BoolFeature : FeatureBase, IBoolFeature
    {
        /// <summary>
        /// The base constructor throws KeyNotFoundException if the feature is not available at
        /// construction time.
        /// </summary>
        public BoolFeature(PropertyName name, PYLON_DEVICE_HANDLE hDev, BoolFeatureIds featureId) : base(name, hDev,
            featureId.ToString())
        {
        }


        public bool Value
        {
            get
            {
                try
                {
                    return Pylon.DeviceGetBooleanFeature(_hDev, Id);
                }
                catch (Exception ex)
                {
                    throw new InvalidOperationException("Error getting boolean feature : " + Id, ex);
                }
            }

            set
            {
                try
                {
                    Pylon.DeviceSetBooleanFeature(_hDev, Id, value);
                }
                catch (Exception ex)
                {
                    throw new ArgumentException("Error setting boolean feature : " + Id + " to " + value, "value", ex);
                }
            }
        }
    }
}
