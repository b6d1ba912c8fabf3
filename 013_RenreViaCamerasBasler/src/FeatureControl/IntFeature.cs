/*
 * Wraps one integer camera feature with no cached state: Minimum, Maximum, Step and Value each
 * query the device on every access, so they follow limit changes made through other features. Read
 * failures become InvalidOperationException and write failures ArgumentException, both naming the
 * feature.
 */
using System;
using PylonC.NET;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Cameras.Basler.FeatureControl
{
    internal class IntFeature : ValueFeature<long>, IIntFeature
    {
        public IntFeature(PropertyName name, PYLON_DEVICE_HANDLE hDev, IntFeatureIds featureId) : base(name, hDev,
            featureId.ToString())
        {
        }

        public override long Minimum
        {
            get
            {
                try
                {
                    return Pylon.DeviceGetIntegerFeatureMin(_hDev, Id);
                }
                catch (Exception ex)
                {
                    throw new InvalidOperationException("Error getting int feature minimum : " + Id, ex);
                }
            }
        }

        public override long Maximum
        {
            get
            {
                try
                {
                    return Pylon.DeviceGetIntegerFeatureMax(_hDev, Id);
                }
                catch (Exception ex)
                {
                    throw new InvalidOperationException("Error getting integer feature maximum : " + Id, ex);
                }
            }
        }

        /// <summary>
        /// The increment that allowed values keep from the minimum; for example, minimum 0 and step
        /// 4 allow 0, 4, 8 and so on. The Value setter does no rounding to it.
        /// </summary>
        public long Step
        {
            get
            {
                try
                {
                    return Pylon.DeviceGetIntegerFeatureInc(_hDev, Id);
                }
                catch (Exception ex)
                {
                    throw new InvalidOperationException("Error getting integer feature step : " + Id, ex);
                }
            }
        }

        public override long Value
        {
            get
            {
                try
                {
                    return Pylon.DeviceGetIntegerFeature(_hDev, Id);
                }
                catch (Exception ex)
                {
                    throw new InvalidOperationException("Error getting integer feature : " + Id, ex);
                }
            }

            set
            {
                try
                {
                    // The value is passed through unchanged; range and step checks are left to the
                    // device, and its rejection becomes an ArgumentException.
                    Pylon.DeviceSetIntegerFeature(_hDev, Id, value);
                }
                catch (Exception ex)
                {
                    throw new ArgumentException("Error setting integer feature : " + Id + " to " + value, "value", ex);
                }
            }
        }

        /// <summary>
        /// Empty because every property already reads live from the device.
        /// </summary>
        public override void Refresh()
        {
        }
    }
}
