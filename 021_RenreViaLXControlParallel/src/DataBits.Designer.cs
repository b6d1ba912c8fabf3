using System.Xml.Serialization;

namespace RenreVia.LXControl.Parallel
{
    /// <summary>
    /// Enumeration of Parallel data bits.
    /// </summary>
    public enum DataBits
    {
        /// <summary>
        /// No data bit.
        /// </summary>
        None = -1,
        /// <summary>
        /// Data bit 0.
        /// </summary>
        Data0,
        /// <summary>
        /// Data bit 1.
        /// </summary>
        Data1,
        /// <summary>
        /// Data bit 2.
        /// </summary>
        Data2,
        /// <summary>
        /// Data bit 3.
        /// </summary>
        Data3,
        /// <summary>
        /// Data bit 4.
        /// </summary>
        Data4,
        /// <summary>
        /// Data bit 5.
        /// </summary>
        Data5,
        /// <summary>
        /// Data bit 6.
        /// </summary>
        Data6,
        /// <summary>
        /// Data bit 7.
        /// </summary>
        Data7
    }
}
