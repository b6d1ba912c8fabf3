namespace FlyCapture2Managed
{
   //
   // Error Types
   //
   public enum ErrorType
   {
      // Undefined error
      Undefined = -1,

      // No errors
      Ok = 0,

      // General failures
      Failed = 1,
      NotImplemented = 2,

      // Errors produced by the bus manager
      FailedBusMasterConnection = 3,
      NotConnected = 4,

      // Errors produced by camera manager
      InitFailed = 5,
      NotInitialized = 6,
      InvalidParameter = 7,
      InvalidSettings = 8,
      InvalidBuManager = 9,
      MemoryAllocationFailed = 10,
      LowLevelFailure = 11,
      NotFound = 12,
      FailedGuid = 13,
      InvalidPacketSize = 14,
      InvalidMode = 15,
      NotInFormat7 = 16,
      NotSupported = 17,
      Timeout = 18,

      // Errors to indicate BusManager functions failure
      BusMasterFailed = 19,
      InvalidGeneration = 20,
      LutFailed = 21,

      // Errors to indicate iidc functions failure
      IidcFailed = 22,
      StrobeFailed = 23,
      TriggerFailed = 24,
      PropertyFailed = 25,
      PropertyNotPresent = 26,

      // Errors to indicate register access failures (Control and Status Register)
      RegisterFailed = 27,
      ReadRegisterFailed = 28,
      WriteRegisterFailed = 29,

      // Errors to indicate isochronous functions failure
      IsochFailed = 30,
      IsochAlreadyStarted = 31,
      IsochNotStarted = 32,
      IsochStartFailed = 33,
      IsochRetrieveBufferFailed = 34,
      IsochStopFailed = 35,
      IsochSyncFailed = 36,
      IsochBandwidthExceeded = 37,
      ImageConversionFailed = 38,

      // General image library failure
      ImageLibraryFailure = 39,

      // Buffer is too small
      BufferTooSmall = 40,
      ImageConsistencyError = 41,
      IncompatibleDriver = 42,
   }


   //
   // Bus speeds.
   //
   public enum BusSpeed
   {
      // IEEE-1394 speed modes.
      S100 = 0,
      S200 = 1,
      S400 = 2,
      S480 = 3,
      S800 = 4,
      S1600 = 5,
      S3200 = 6,
      S5000 = 7,

      // GigE speed modes.
      GigE_10Base_T = 8,
      GigE_100Base_T = 9,
      GigE_1000Base_T = 10,
      GigE_10000Base_T = 11,

      // Generic speed modes.
      Fastest = 12,
      /// <summary>
      /// Fastest and Any are requests for the library to choose, not measured speeds.
      /// </summary>
      Any = 13,
      /// <summary>
      /// Negative so it sits outside the contiguous 0..13 range of real values.
      /// </summary>
      Unknown = -1,
   }


   //
   // PCIe bus speeds.
   //
   public enum PCIeBusSpeed
   {
      Speed_2_5 = 0,
      Speed_5_0 = 1,
      Unknown = -1,
   }


   //
   // Bayer Tile Formats
   //
   public enum BayerTileFormat
   {
      None = 0,
      RGGB = 1,
      GRBG = 2,
      GBRG = 3,
      BGGR = 4,
   }


   //
   // Color processing algorithms
   //
   public enum ColorProcessingAlgorithm
   {
      Default = 0,
      NoColorProcessing = 1,
      NearestNeighbor = 2,
      EdgeSensing = 3,
      HQLinear = 4,
      Rigorous = 5,
      IPP = 6,
      Directional = 7,
      WeightedDirectional = 8,
   }


   // Bus types
   public enum InterfaceType
   {
      // IEEE 1394
      Ieee1394 = 0,

      // USB 2
      Usb2 = 1,

      // USB 3
      Usb3 = 2,

      // GigE
      GigE = 3,

      // Unknown bus
      Unknown = 4,
   }


   //
   // Allocation of bandwidth on the IEEE-1394 bus.
   //
   public enum BandwidthAllocation
   {
      Off = 0,
      On = 1,
      Unsupported = 2,
      Unspecified = 3,
   }


   //
   // Grab modes.
   //
   public enum GrabMode
   {
      DropFrames = 0,
      BufferFrames = 1,
      Unspecified = 2,
   }


   //
   // GrabTimeout
   //
   public enum GrabTimeout
   {
      None = 0,
      /// <summary>
      /// Negative values are sentinels and cannot be taken as a millisecond count.
      /// </summary>
      Infinite = -1,
      Unspecified = -2,
   }


   //
   // Video modes
   //
   public enum VideoMode
   {
      VideoMode160x120Yuv444 = 0,
      VideoMode320x240Yuv422 = 1,
      VideoMode640x480Yuv411 = 2,
      VideoMode640x480Yuv422 = 3,
      VideoMode640x480Rgb = 4,
      VideoMode640x480Y8 = 5,
      VideoMode640x480Y16 = 6,
      VideoMode800x600Yuv422 = 7,
      VideoMode800x600Rgb = 8,
      VideoMode800x600Y8 = 9,
      VideoMode800x600Y16 = 10,
      VideoMode1024x768Yuv422 = 11,
      VideoMode1024x768Rgb = 12,
      VideoMode1024x768Y8 = 13,
      VideoMode1024x768Y16 = 14,
      VideoMode1280x960Yuv422 = 15,
      VideoMode1280x960Rgb = 16,
      VideoMode1280x960Y8 = 17,
      VideoMode1280x960Y16 = 18,
      VideoMode1600x1200Yuv422 = 19,
      VideoMode1600x1200Rgb = 20,
      VideoMode1600x1200Y8 = 21,
      VideoMode1600x1200Y16 = 22,
      VideoModeFormat7 = 23,
      /// <summary>
      /// Count of modes, not a selectable mode.
      /// </summary>
      NumberOfVideoModes = 24,
   }


   //
   // Frame rates
   //
   // FrameRateFormat7 indicates dependency on Format7 and a fixed frame rate is
   // not specified.
   //
   public enum FrameRate
   {
      FrameRate1_875 = 0,
      FrameRate3_75 = 1,
      FrameRate7_5 = 2,
      FrameRate15 = 3,
      FrameRate30 = 4,
      FrameRate60 = 5,
      FrameRate120 = 6,
      FrameRate240 = 7,
      FrameRateFormat7 = 8,
      /// <summary>
      /// Count of rates, not a selectable rate.
      /// </summary>
      NumberOfFrameRates = 9,
   }


   //
   // Byte order
   //
   public enum ByteOrder
   {
      LittleEndian = 0,
      BigEndian = 1,
   }


   //
   // Pixel formats
   //
   // The pixel format represents the data format from the camera to the host.
   public enum PixelFormat
   {
      /// <summary>
      /// Pixel formats are single-bit flags in the upper bits; 0x80000000 does not fit in int, so
      /// unchecked is needed to store it as the negative value.
      /// </summary>
      PixelFormatMono8 = unchecked( (int)0x80000000 ),
      PixelFormat411Yuv8 = 0x40000000,
      PixelFormat422Yuv8 = 0x20000000,
      PixelFormat444Yuv8 = 0x10000000,
      PixelFormatRgb8 = 0x08000000,

      PixelFormatMono16 = 0x04000000,
      PixelFormatRgb16 = 0x02000000,
      PixelFormatSignedMono16 = 0x01000000,
      PixelFormatSignedRgb16 = 0x00800000,

      PixelFormatRaw8 = 0x00400000,
      PixelFormatRaw16 = 0x00200000,
      PixelFormatMono12 = 0x00100000,
      PixelFormatRaw12 = 0x00080000,

      /// <summary>
      /// Derived formats reuse a base flag bit and set low bits to tell them apart, e.g. Bgr is
      /// Mono8's bit plus 0x8, so test equality rather than single bits.
      /// </summary>
      PixelFormatBgr = unchecked( (int)0x80000008 ),
      PixelFormatBgru = 0x40000008,
      /// <summary>
      /// Alias with the same value as PixelFormatRgb8, so the two compare equal.
      /// </summary>
      PixelFormatRgb = PixelFormatRgb8,
      PixelFormatRgbu = 0x40000002,
      PixelFormatBgr16 = 0x02000001,
      PixelFormatBgru16 = 0x02000002,

      PixelFormat422Yuv8Jpeg = 0x40000001,

      /// <summary>
      /// A count, not a flag; it lies outside the bit pattern of the other members.
      /// </summary>
      NumberOfPixelFormats = 20,
   }


   //
   // Operating system type
   //
   public enum OSType
   {
      WindowsX86 = 0,
      WindowsX64 = 1,
      LinuxX86 = 2,
      LinuxX64 = 3,
      Mac = 4,
      UnknownOS = 5,
   }


   //
   // Driver type
   //
   public enum DriverType
   {
      // IEEE1394
      Ieee1394_Cam = 0,
      Ieee1394_Pro = 1,
      Ieee1394_Juju = 2,
      Ieee1394_Video1394 = 3,
      Ieee1394_Raw1394 = 4,

      // USB
      Usb_None = 5,
      Usb_Cam = 6,
      Usb3_Pro = 7,

      // GigE
      GigE_None = 8,
      GigE_Filter = 9,
      GigE_Pro = 10,
      GigE_Lwf = 11,

      Unknown = -1,
   }


   //
   // GigE properties.
   //
   public enum GigEPropertyType
   {
      Heartbeat = 0,
      HeartbeatTimeout = 1,
      PacketSize = 2,
      PacketDelay = 3,
   }


   //
   // Properties available to Get/SetProperty methods.
   //
   public enum PropertyType
   {
      Brightness = 0,
      AutoExposure = 1,
      Sharpness = 2,
      WhiteBalance = 3,
      Hue = 4,
      Saturation = 5,
      Gamma = 6,
      Iris = 7,
      Focus = 8,
      Zoom = 9,
      Pan = 10,
      Tilt = 11,
      Shutter = 12,
      Gain = 13,
      TriggerMode = 14,
      TriggerDelay = 15,
      FrameRate = 16,
      Temperature = 17,
      Unspecified = 18,
   }

   //
   // Statistics channels
   //
   public enum StatisticsChannel
   {
      Grey = 0,
      Red = 1,
      Green = 2,
      Blue = 3,

      Hue = 4,
      Saturation = 5,
      Lightness = 6,

      /// <summary>
      /// Count of channels, usable as an array bound for the members above.
      /// </summary>
      NumberOfStatisticsChannels = 7,
   }

   //
   // Allowed File Formats.
   //
   public enum ImageFileFormat
   {
      /// <summary>
      /// Negative so that all concrete formats keep their 0-based values.
      /// </summary>
      FromFileExtension = -1,

      Pgm = 0,
      Ppm = 1,
      Bmp = 2,
      Jpeg = 3,
      Jpeg2000 = 4,
      Tiff = 5,
      Png = 6,
      Raw = 7,
   }

   //
   // Bus event types.
   //
   public enum ManagedCallbackType
   {
      BusReset = 0,
      Arrival = 1,
      Removal = 2,
   }
}
