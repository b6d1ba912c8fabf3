using System;

namespace RenreVia.Base
{
    /// <summary>
    /// An attribute added to a camera driver assembly which 
    /// specifies the class which implements the driver
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public class ProviderClassAttribute : Attribute
    {
        /// <summary>
        /// Create a new ProviderClassAttribute
        /// </summary>
        /// <param name="providerClasses"></param>
        protected ProviderClassAttribute(string providerClasses)
        {
            // The string is the full class name given to a derived attribute. The constructor is
            // protected, so this attribute can only be used through DeviceEnumeratorClassAttribute
            // or LXControlClassAttribute.
            this.ProviderClasses = providerClasses;
        }

        /// <summary>
        /// The actual content of the attribute
        /// </summary>
        public string ProviderClasses { get; set; }
    }

    /// <summary>
    /// An attribute used to specify the camera provider class
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public class DeviceEnumeratorClassAttribute : ProviderClassAttribute
    {
        /// <summary>
        /// Create a new DeviceEnumeratorClassAttribute
        /// </summary>
        /// <param name="deviceEnumeratorClassName">The full name of the class that implements the device enumerator
        /// provider. This should be an implementation of RenreVia.Base.IDeviceEnumerator</param>
        public DeviceEnumeratorClassAttribute(string deviceEnumeratorClassName) : base(deviceEnumeratorClassName) { }
    }

    /// <summary>
    /// An attribute used to specify the class of the LX control provider
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public class LXControlClassAttribute : ProviderClassAttribute
    {
        /// <summary>
        /// Create a new LXControlClassAttribute
        /// </summary>
        /// <param name="providerClasses">The full name of the class which implements the LX control</param>
        public LXControlClassAttribute(string providerClasses) : base(providerClasses) { }
    }
}
