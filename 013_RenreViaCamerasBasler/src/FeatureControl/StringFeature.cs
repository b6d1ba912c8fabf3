/*
 * Wraps one string camera feature, reading and writing its text straight from the device through
 * the generic string conversion calls with no cache. Read failures surface as
 * InvalidOperationException and write failures as ArgumentException, each naming the feature.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using PylonC.NET;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Cameras.Basler.FeatureControl
{
    internal class StringFeature : FeatureBase
    {
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public StringFeature(PropertyName name, PYLON_DEVICE_HANDLE hDev, StringFeatureIds featureId)
            : base(name, hDev, featureId.ToString())
        {
        }


        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public string Value
        {
            get
            {
                try
                {
                    // Uses the same conversion call as EnumFeature, but the text is returned as-is
                    // with no entry-name handling.
                    return Pylon.DeviceFeatureToString(_hDev, Id);
                }
                catch (Exception ex)
                {
                    throw new InvalidOperationException("Error getting string feature : " + Id, ex);
                }
            }

            set
            {
                try
                {
                    Pylon.DeviceFeatureFromString(_hDev, Id, value);
                }
                catch (Exception ex)
                {
                    throw new ArgumentException("Error setting string feature : " + Id + " to " + value, "value", ex);
                }
            }
        }
    }
}
