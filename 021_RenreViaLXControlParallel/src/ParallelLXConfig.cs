#region Using directives

using System;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

#endregion

namespace RenreVia.LXControl.Parallel
{
    /// <summary>
    /// Class controling the configuration settings of the driver.
    /// </summary>
    [Serializable]
    public class ParallelLXConfig : ICloneable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ParallelLXConfig"/> class.
        /// </summary>
        public ParallelLXConfig()
        {
            // All three pins start as None, so a new or empty config reports no shutter, amplifier
            // or exposure control.
            ExposureControlBit = AmpControlBit = ShutterControlBit = DataBits.None;
        }

        /// <summary>
        /// Gets or sets the exposure control bit.
        /// </summary>
        /// <value>
        /// The exposure control bit.
        /// </value>
        public DataBits ExposureControlBit { get; set; }

        /// <summary>
        /// Gets or sets the shutter control bit.
        /// </summary>
        /// <value>
        /// The shutter control bit.
        /// </value>
        public DataBits ShutterControlBit { get; set; }

        /// <summary>
        /// Gets or sets the amplifier control bit.
        /// </summary>
        /// <value>
        /// The amplifier control bit.
        /// </value>
        public DataBits AmpControlBit { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [invert exposure control].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [invert exposure control]; otherwise, <c>false</c>.
        /// </value>
        public bool InvertExposureControl { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [invert shutter control].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [invert shutter control]; otherwise, <c>false</c>.
        /// </value>
        public bool InvertShutterControl { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [invert amplifier control].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [invert amplifier control]; otherwise, <c>false</c>.
        /// </value>
        public bool InvertAmpControl { get; set; }

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        public object Clone()
        {
            // A shallow copy is enough because every property is an enum or a bool.
            return MemberwiseClone();
        }

        /// <summary>
        /// Copies the relevant config properties from the supplied object
        /// </summary>
        /// <param name="copyConfig">The config object to copy values from</param>
        internal void ApplyConfig(ParallelLXConfig copyConfig)
        {
            // Use reflection to set all of the properties in this object using the
            // values from the copyConfig
            foreach (PropertyInfo propInfo in GetType().GetProperties())
            {
                // Every public property is copied, so each one needs a public getter and setter;
                // otherwise GetGetMethod or GetSetMethod returns null and the Invoke call below
                // throws. Values are written into this existing instance, so holders of the
                // reference see the change.
                MethodInfo getMethod = propInfo.GetGetMethod();
                MethodInfo setMethod = propInfo.GetSetMethod();
                object value = getMethod.Invoke(copyConfig, null);
                object[] setParams = new object[] { value };
                setMethod.Invoke(this, setParams);
            }

        }

        /// <summary>
        /// Serialize this config object.
        /// </summary>
        /// <returns></returns>
        internal string Serialize()
        {
            // Public read/write properties become XML elements; LoadConfig reads them back with a
            // serializer for the same type, so renaming a property breaks previously saved
            // settings.
            XmlSerializer xmlSerializer = new XmlSerializer(this.GetType());
            using (StringWriter textWriter = new StringWriter())
            {
                xmlSerializer.Serialize(textWriter, this);
                return textWriter.ToString();
            }
        }
    }
}
