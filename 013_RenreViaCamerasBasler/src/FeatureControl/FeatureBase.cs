/*
 * Holds what every feature wrapper shares: the display name, the device feature name and the
 * device handle. Its status properties query the device on every read. Construction fails with
 * KeyNotFoundException when the feature is not available at that moment, and the factory methods
 * catch that to return null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using PylonC.NET;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Cameras.Basler.FeatureControl
{
    internal abstract class FeatureBase : IFeatureBase
    {
        protected readonly PYLON_DEVICE_HANDLE _hDev;


        protected FeatureBase(PropertyName displayName, PYLON_DEVICE_HANDLE hDev, String featureId)
        {
            Name = displayName;
            Id = featureId;
            _hDev = hDev;

            if (!Pylon.DeviceFeatureIsAvailable(hDev, Id))
                throw new KeyNotFoundException("The feature " + Id + " is not available.");
        }


        public String Id { get; }

        public PropertyName Name { get; }


        public bool IsImplemented => Pylon.DeviceFeatureIsImplemented(_hDev, Id);

        public bool IsAvailable => Pylon.DeviceFeatureIsAvailable(_hDev, Id);

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public bool IsReadable => Pylon.DeviceFeatureIsReadable(_hDev, Id);

        public bool IsWritable => Pylon.DeviceFeatureIsWritable(_hDev, Id);


        public virtual void ApplyValue()
        {
        }
    }
}
