/*
 * Declares plain settings and status objects for camera images. CameraStats gathers error
 * counters, power readings and timing for one camera. A set of per-format option classes (PNG,
 * PPM, PGM, TIFF, JPEG, JPEG 2000, BMP, AVI, MJPG, H.264) carries format settings, and SystemInfo
 * describes the host machine. Every property only reads or writes a private backing field with no
 * validation, so a value is exactly what was last assigned. The option classes matter mostly
 * through their constructors, which supply the defaults a caller gets without changing anything.
 */
using System.Runtime.InteropServices;
using FlyCapture2;

namespace FlyCapture2Managed
{
    /// <summary>
    /// A CameraStats object.
    /// Contains the statistics of a specified camera.
    /// </summary>
    public class CameraStats
    {
        /// <summary>
        /// imageDropped, imageCorrupt, imageXmitFailed and the other counters are unsigned and
        /// start at zero. The class never increments them; it only holds what is assigned.
        /// </summary>
        private uint imageDroppedValue;
        public uint imageDropped
        {
            get
            {
                return this.imageDroppedValue;
            }
            set
            {
                this.imageDroppedValue = value;
            }
        }

        private uint imageCorruptValue;
        public uint imageCorrupt
        {
            get
            {
                return this.imageCorruptValue;
            }
            set
            {
                this.imageCorruptValue = value;
            }
        }

        private uint imageXmitFailedValue;
        public uint imageXmitFailed
        {
            get
            {
                return this.imageXmitFailedValue;
            }
            set
            {
                this.imageXmitFailedValue = value;
            }
        }

        private uint imageDriverDroppedValue;
        public uint imageDriverDropped
        {
            get
            {
                return this.imageDriverDroppedValue;
            }
            set
            {
                this.imageDriverDroppedValue = value;
            }
        }

        private uint regReadFailedValue;
        public uint regReadFailed
        {
            get
            {
                return this.regReadFailedValue;
            }
            set
            {
                this.regReadFailedValue = value;
            }
        }

        private uint regWriteFailedValue;
        public uint regWriteFailed
        {
            get
            {
                return this.regWriteFailedValue;
            }
            set
            {
                this.regWriteFailedValue = value;
            }
        }

        private uint portErrorsValue;
        public uint portErrors
        {
            get
            {
                return this.portErrorsValue;
            }
            set
            {
                this.portErrorsValue = value;
            }
        }

        /// <summary>
        /// cameraPowerUp is false until set, and the U1 attributes below fix its interop size at
        /// one byte in both directions.
        /// </summary>
        private bool cameraPowerUpValue;
        public bool cameraPowerUp
        {
            [return:System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get
            {
                return this.cameraPowerUpValue;
            }
            [param:System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            set
            {
                this.cameraPowerUpValue = value;
            }
        }

        /// <summary>
        /// The constructor gives this list, and cameraCurrents, an empty List&lt;float&gt;, so a
        /// new instance can be enumerated without a null check. The setter stores the caller's own
        /// list object, so later changes to that list show through this property.
        /// </summary>
        private System.Collections.Generic.List<float> cameraVoltagesValue;
        public System.Collections.Generic.List<float> cameraVoltages
        {
            get
            {
                return this.cameraVoltagesValue;
            }
            set
            {
                this.cameraVoltagesValue = value;
            }
        }

        /// <summary>
        /// numVoltages is a separate field, not computed from cameraVoltages.Count, so the two can
        /// differ. For example, after three voltages are added to the list, numVoltages still reads
        /// 0 until it is set.
        /// </summary>
        private uint numVoltagesValue;
        public uint numVoltages
        {
            get
            {
                return this.numVoltagesValue;
            }
            set
            {
                this.numVoltagesValue = value;
            }
        }

        private System.Collections.Generic.List<float> cameraCurrentsValue;
        public System.Collections.Generic.List<float> cameraCurrents
        {
            get
            {
                return this.cameraCurrentsValue;
            }
            set
            {
                this.cameraCurrentsValue = value;
            }
        }

        /// <summary>
        /// Like numVoltages, numCurrents is stored independently of cameraCurrents.Count and does
        /// not change when the list does.
        /// </summary>
        private uint numCurrentsValue;
        public uint numCurrents
        {
            get
            {
                return this.numCurrentsValue;
            }
            set
            {
                this.numCurrentsValue = value;
            }
        }

        /// <summary>
        /// temperature is stored as an unsigned integer exactly as assigned; no unit conversion
        /// happens here.
        /// </summary>
        private uint temperatureValue;
        public uint temperature
        {
            get
            {
                return this.temperatureValue;
            }
            set
            {
                this.temperatureValue = value;
            }
        }

        /// <summary>
        /// Both elapsed-time fields are uint and start at zero; the class neither advances nor
        /// resets them.
        /// </summary>
        private uint timeSinceInitializationValue;
        public uint timeSinceInitialization
        {
            get
            {
                return this.timeSinceInitializationValue;
            }
            set
            {
                this.timeSinceInitializationValue = value;
            }
        }

        private uint timeSinceBusResetValue;
        public uint timeSinceBusReset
        {
            get
            {
                return this.timeSinceBusResetValue;
            }
            set
            {
                this.timeSinceBusResetValue = value;
            }
        }

        /// <summary>
        /// The constructor puts a new TimeStamp here, and the setter replaces it with whatever the
        /// caller passes.
        /// </summary>
        private TimeStamp timeStampValue;
        public TimeStamp timeStamp
        {
            get
            {
                return this.timeStampValue;
            }
            set
            {
                this.timeStampValue = value;
            }
        }

        /// <summary>
        /// The requested and received resend packet counts are independent; the class does not
        /// enforce received being at most requested.
        /// </summary>
        private uint numResendPacketsRequestedValue;
        public uint numResendPacketsRequested
        {
            get
            {
                return this.numResendPacketsRequestedValue;
            }
            set
            {
                this.numResendPacketsRequestedValue = value;
            }
        }

        private uint numResendPacketsReceivedValue;
        public uint numResendPacketsReceived
        {
            get
            {
                return this.numResendPacketsReceivedValue;
            }
            set
            {
                this.numResendPacketsReceivedValue = value;
            }
        }

        /// <summary>
        /// Creates a new CameraStats instance.
        /// \return A new CameraStats instance.
        /// </summary>
        public CameraStats()
        {
            // The lists start empty rather than null, while numVoltages and numCurrents stay 0, so
            // a fresh instance's counts match its empty lists until either side is changed.
            cameraVoltagesValue = new System.Collections.Generic.List<float>();
            cameraCurrentsValue = new System.Collections.Generic.List<float>();
            timeStampValue = new TimeStamp();
        }
    }

    /// <summary>
    /// PNG image options.
    /// </summary>
    public class PngOption
    {
        /// <summary>
        /// interlaced is not set in the constructor, so it defaults to false.
        /// </summary>
        private bool interlacedValue;
        public bool interlaced
        {
            [return:System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get
            {
                return this.interlacedValue;
            }
            [param:System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            set
            {
                this.interlacedValue = value;
            }
        }

        /// <summary>
        /// As a uint, compressionLevel cannot hold a negative value; no upper bound is checked
        /// here.
        /// </summary>
        private uint compressionLevelValue;
        public uint compressionLevel
        {
            get
            {
                return this.compressionLevelValue;
            }
            set
            {
                this.compressionLevelValue = value;
            }
        }

        /// <summary>
        /// Creates a new PngOption instance.
        /// \return A new PngOption instance.
        /// </summary>
        public PngOption()
        {
            // A new PngOption therefore starts non-interlaced with compressionLevel 6.
            this.compressionLevelValue = 6;
        }
    }

    /// <summary>
    /// PPM image options.
    /// </summary>
    public class PpmOption
    {
        /// <summary>
        /// binaryFile starts true, unlike the C# default of false, so a caller that wants the other
        /// form must clear it explicitly.
        /// </summary>
        private bool binaryFileValue;
        public bool binaryFile
        {
            [return:System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get
            {
                return this.binaryFileValue;
            }
            [param:System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            set
            {
                this.binaryFileValue = value;
            }
        }

        /// <summary>
        /// Creates a new PpmOption instance.
        /// \return A new PpmOption instance.
        /// </summary>
        public PpmOption()
        {
            this.binaryFileValue = true;
        }
    }

    /// <summary>
    /// PGM image options.
    /// </summary>
    public class PgmOption
    {
        /// <summary>
        /// This has the same default as PpmOption: binaryFile begins true.
        /// </summary>
        private bool binaryFileValue;
        public bool binaryFile
        {
            [return:System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get
            {
                return this.binaryFileValue;
            }
            [param:System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            set
            {
                this.binaryFileValue = value;
            }
        }

        /// <summary>
        /// Creates a new PgmOption instance.
        /// \return A new PgmOption instance.
        /// </summary>
        public PgmOption()
        {
            this.binaryFileValue = true;
        }
    }

    /// <summary>
    /// TIFF image options.
    /// </summary>
    public class TiffOption
    {
        /// <summary>
        /// Members are numbered from 1, so the enum's default value 0 matches no named member. The
        /// constructor sets compression, so a new TiffOption never holds that unnamed 0.
        /// </summary>
        public enum CompressionMethod : int
        {
            /// <summary>
            /// No compression.
            /// </summary> 
            None    = 1,
            /// <summary>
            /// PackBits compression. 
            /// </summary> 
            PackBits = 2,
            /// <summary>
            /// Deflate compression.
            /// </summary> 
            Deflate  = 3,
            /// <summary>
            /// AdobeDeflate compression.
            /// </summary> 
            AdobeDeflate = 4,
            /// <summary>
            /// CcittFax3 compression.
            /// </summary> 
            CcittFax3 = 5,
            /// <summary>
            /// CcittFax4 compression.
            /// </summary> 
            CcittFax4 = 6,
            /// <summary>
            /// Lzw compression.
            /// </summary> 
            Lzw = 7,
            /// <summary>
            /// Jpeg compression.
            /// </summary> 
            Jpeg = 8,
        }

        private CompressionMethod compressionValue;
        public CompressionMethod compression
        {
            get
            {
                return this.compressionValue;
            }
            set
            {
                // The setter checks nothing, so any int cast to CompressionMethod, such as
                // (CompressionMethod)0 or (CompressionMethod)99, can still be stored.
                this.compressionValue = value;
            }
        }

        /// <summary>
        /// Creates a new TiffOption instance.
        /// \return A new TiffOption instance.
        /// </summary>
        public TiffOption()
        {
            // New instances use Lzw, whose underlying value is 7.
            this.compressionValue = CompressionMethod.Lzw;
        }
    }

    /// <summary>
    /// JPEG image options.
    /// </summary>
    public class JpegOption
    {
        /// <summary>
        /// progressive is left at its default of false.
        /// </summary>
        private bool progressiveValue;
        public bool progressive
        {
            [return:System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get
            {
                return this.progressiveValue;
            }
            [param:System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            set
            {
                this.progressiveValue = value;
            }
        }

        /// <summary>
        /// quality is unsigned and unchecked; the constructor starts it at 75.
        /// </summary>
        private uint qualityValue;
        public uint quality
        {
            get
            {
                return this.qualityValue;
            }
            set
            {
                this.qualityValue = value;
            }
        }

        /// <summary>
        /// Creates a new JpegOption instance.
        /// \return A new JpegOption instance.
        /// </summary>
        public JpegOption()
        {
            this.qualityValue = 75;
        }
    }

    /// <summary>
    /// JPEG 2000 image options.
    /// </summary>
    public class Jpg2Option
    {
        /// <summary>
        /// quality is a uint like JpegOption's, but it starts at 16 rather than the 75 used by
        /// JpegOption and MJPGOption.
        /// </summary>
        private uint qualityValue;
        public uint quality
        {
            get
            {
                return this.qualityValue;
            }
            set
            {
                this.qualityValue = value;
            }
        }

        /// <summary>
        /// Creates a new Jpg2Option instance.
        /// \return A new Jpg2Option instance.
        /// </summary>
        public Jpg2Option()
        {
            this.qualityValue = 16;
        }
    }

    /// <summary>
    /// BMP image options.
    /// </summary>
    public class BMPOption
    {
        /// <summary>
        /// The constructor writes false explicitly, the same value the field would hold anyway, so
        /// new instances are not 8-bit indexed.
        /// </summary>
        private bool indexedColor_8bitValue;
        public bool indexedColor_8bit
        {
            [return:System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get
            {
                return this.indexedColor_8bitValue;
            }
            [param:System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            set
            {
                this.indexedColor_8bitValue = value;
            }
        }

        /// <summary>
        /// Creates a new BMPOption instance.
        /// \return A new BMPOption instance.
        /// </summary>
        public BMPOption()
        {
            this.indexedColor_8bitValue = false;
        }
    }

    /// <summary>
    /// AVI image options.
    /// </summary>
    public class AviOption
    {
        /// <summary>
        /// frameRate is a float, so fractional rates are kept as given. The constructor sets 15,
        /// and nothing enforces a positive value.
        /// </summary>
        private float frameRateValue;
        public float frameRate
        {
            get
            {
                return this.frameRateValue;
            }
            set
            {
                this.frameRateValue = value;
            }
        }

        /// <summary>
        /// Creates a new AviOption instance.
        /// \return A new AviOption instance.
        /// </summary>
        public AviOption()
        {
            this.frameRateValue = 15;
        }
    }

    /// <summary>
    /// MJPG image options.
    /// </summary>
    public class MJPGOption
    {
        private float frameRateValue;
        public float frameRate
        {
            get
            {
                return this.frameRateValue;
            }
            set
            {
                this.frameRateValue = value;
            }
        }

        /// <summary>
        /// Unlike JpegOption.quality, this is a signed int, so negative values can be stored; the
        /// constructor starts it at 75.
        /// </summary>
        private int qualityValue;
        public int quality
        {
            get
            {
                return this.qualityValue;
            }
            set
            {
                this.qualityValue = value;
            }
        }

        /// <summary>
        /// Creates a new MJPGOption instance.
        /// \return A new MJPGOption instance.
        /// </summary>
        public MJPGOption()
        {
            this.frameRateValue = 15;
            this.qualityValue = 75;
        }
    }

    /// <summary>
    /// H264 image options.
    /// </summary>
    public class H264Option
    {
        private float frameRateValue;
        public float frameRate
        {
            get
            {
                return this.frameRateValue;
            }
            set
            {
                this.frameRateValue = value;
            }
        }

        /// <summary>
        /// width and height are signed ints that the constructor sets to 0 explicitly; the class
        /// gives 0 no special handling of its own.
        /// </summary>
        private int widthValue;
        public int width
        {
            get
            {
                return this.widthValue;
            }
            set
            {
                this.widthValue = value;
            }
        }

        private int heightValue;
        public int height
        {
            get
            {
                return this.heightValue;
            }
            set
            {
                this.heightValue = value;
            }
        }

        /// <summary>
        /// bitrate is a signed int that starts at 1000000. An int holds at most 2147483647, so no
        /// larger bitrate can be stored here.
        /// </summary>
        private int bitrateValue;
        public int bitrate
        {
            get
            {
                return this.bitrateValue;
            }
            set
            {
                this.bitrateValue = value;
            }
        }

        /// <summary>
        /// Creates a new H264Option instance.
        /// \return A new H264Option instance.
        /// </summary>
        public H264Option()
        {
            // New H264Option values start at frameRate 15, width and height 0, and bitrate
            // 1000000.
            this.frameRateValue = 15;
            this.widthValue = 0;
            this.heightValue = 0;
            this.bitrateValue = 1000000;
        }
    }

    /// <summary>
    /// Contains the system specification information.
    /// </summary>
    public class SystemInfo
    {
        /// <summary>
        /// The constructor sets nothing, so osType and byteOrder start at their enums' zero value,
        /// the string properties start null and the numbers start at 0.
        /// </summary>
        private OSType osTypeValue;
        public OSType osType
        {
            get
            {
                return this.osTypeValue;
            }
            set
            {
                this.osTypeValue = value;
            }
        }

        /// <summary>
        /// osDescription, cpuDescription, driverList, libraryList and gpuDescription can all be
        /// null on a new instance, so check for null when reading them.
        /// </summary>
        private string osDescriptionValue;
        public string osDescription
        {
            get
            {
                return this.osDescriptionValue;
            }
            set
            {
                this.osDescriptionValue = value;
            }
        }

        private ByteOrder byteOrderValue;
        public ByteOrder byteOrder
        {
            get
            {
                return this.byteOrderValue;
            }
            set
            {
                this.byteOrderValue = value;
            }
        }

        /// <summary>
        /// systemMemorySize is a uint, so the largest value it can store is 4294967295, in whatever
        /// unit the assigner uses.
        /// </summary>
        private uint systemMemorySizeValue;
        public uint systemMemorySize
        {
            get
            {
                return this.systemMemorySizeValue;
            }
            set
            {
                this.systemMemorySizeValue = value;
            }
        }

        private string cpuDescriptionValue;
        public string cpuDescription
        {
            get
            {
                return this.cpuDescriptionValue;
            }
            set
            {
                this.cpuDescriptionValue = value;
            }
        }

        private uint numCpuCoresValue;
        public uint numCpuCores
        {
            get
            {
                return this.numCpuCoresValue;
            }
            set
            {
                this.numCpuCoresValue = value;
            }
        }

        /// <summary>
        /// driverList and libraryList are single strings, not collections; how entries are
        /// separated inside them depends on whoever fills them.
        /// </summary>
        private string driverListValue;
        public string driverList
        {
            get
            {
                return this.driverListValue;
            }
            set
            {
                this.driverListValue = value;
            }
        }

        private string libraryListValue;
        public string libraryList
        {
            get
            {
                return this.libraryListValue;
            }
            set
            {
                this.libraryListValue = value;
            }
        }

        private string gpuDescriptionValue;
        public string gpuDescription
        {
            get
            {
                return this.gpuDescriptionValue;
            }
            set
            {
                this.gpuDescriptionValue = value;
            }
        }

        /// <summary>
        /// Screen width and height are stored separately and stay 0 until assigned.
        /// </summary>
        private uint screenWidthValue;
        public uint screenWidth
        {
            get
            {
                return this.screenWidthValue;
            }
            set
            {
                this.screenWidthValue = value;
            }
        }

        private uint screenHeightValue;
        public uint screenHeight
        {
            get
            {
                return this.screenHeightValue;
            }
            set
            {
                this.screenHeightValue = value;
            }
        }

        /// <summary>
        /// Creates a new SystemInfo instance.
        /// \return A new SystemInfo instance.
        /// </summary>
        public SystemInfo()
        {
        }
    }
}
