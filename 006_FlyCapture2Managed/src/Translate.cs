/*
 * Converts values between the managed wrapper types and the native FlyCapture2 structs and enums.
 * The translate overloads cast an enum value to its counterpart in the other enum. The ToMgd
 * overloads read a native struct through a pointer and fill a managed object that the caller
 * passes in. The ToNative overloads copy managed fields into native memory that the caller owns.
 * Conversions nest: struct conversions call translate for their enum fields, camera info calls the
 * MAC and IP address overloads, and camera statistics call the time stamp overload. No state is
 * shared between calls; callers must supply valid pointers to complete native structs and non-null
 * managed objects.
 */
using System;
using System.Runtime.InteropServices;
using System.Net;
using System.Net.NetworkInformation;

namespace FlyCapture2Managed
{
    /// <summary>
    /// Every conversion member is static, so the class only groups them. The constructor is private
    /// and the class is sealed, so no other code can create an instance or derive from it. The
    /// dispose members at the end do no conversion work.
    /// </summary>
    internal sealed class Translate : IDisposable
    {
        // Translation methods for enums
        #region Enums
        internal static FlyCapture2.GigEPropertyType translate(GigEPropertyType propType)
        {
            // The enum conversions in this file are plain casts on the underlying integer. A
            // managed member therefore maps to the native member with the same numeric value, not
            // the same name. A cast never checks range, so an integer with no named member in the
            // target enum passes through unchanged and does not throw.
            return (FlyCapture2.GigEPropertyType)propType;
        }

        internal static GigEPropertyType translate(FlyCapture2.GigEPropertyType propType)
        {
            // Both directions only reinterpret the integer, so converting a value to native and
            // back returns exactly the value that went in.
            return (GigEPropertyType)propType;
        }

        internal static FlyCapture2.ByteOrder translate(ByteOrder byteOrder)
        {
            // The byte order value keeps its numeric value in both directions; SystemInfo
            // conversion uses the native-to-managed direction.
            return (FlyCapture2.ByteOrder)byteOrder;
        }

        internal static ByteOrder translate(FlyCapture2.ByteOrder byteOrder)
        {
            // Used by ToMgd for SystemInfo to fill the managed byteOrder field.
            return (ByteOrder)byteOrder;
        }

        internal static FlyCapture2.OSType translate(OSType osType)
        {
            // The operating system type is carried across by numeric value, like the other enum
            // pairs.
            return (FlyCapture2.OSType)osType;
        }

        internal static OSType translate(FlyCapture2.OSType osType)
        {
            // Used by ToMgd for SystemInfo to fill the managed osType field.
            return (OSType)osType;
        }
        #endregion // Enums

        // Translation methods for statistics structs
        #region Statistics
        internal static FlyCapture2.ImageStatistics.StatisticsChannel translate(StatisticsChannel channel)
        {
            // The statistics channel selector is kept by number: a channel whose underlying value
            // is 2 becomes whichever target member has the value 2.
            return (FlyCapture2.ImageStatistics.StatisticsChannel)channel;
        }

        internal static StatisticsChannel translate(FlyCapture2.ImageStatistics.StatisticsChannel channel)
        {
            // Reverse cast for statistics channels, so a round trip gives back the same channel
            // number.
            return (StatisticsChannel)channel;
        }
        #endregion // Statistics

        // Translation methods for saving structs
        #region Saving
        internal static FlyCapture2.TIFFOption.CompressionMethod translate(TiffOption.CompressionMethod method)
        {
            // TIFF compression methods are matched by integer value; ToNative for TiffOption uses
            // this overload for its only field.
            return (FlyCapture2.TIFFOption.CompressionMethod)method;
        }

        internal static TiffOption.CompressionMethod translate(FlyCapture2.TIFFOption.CompressionMethod method)
        {
            // Native-to-managed direction of the TIFF compression cast.
            return (TiffOption.CompressionMethod)method;
        }

        internal static FlyCapture2.ImageFileFormat translate(ImageFileFormat fileFmt)
        {
            // The image file format is cast by value, so both enums must list the same formats
            // under the same numbers.
            return (FlyCapture2.ImageFileFormat)fileFmt;
        }
        internal static ImageFileFormat translate(FlyCapture2.ImageFileFormat fileFmt)
        {
            return (ImageFileFormat)fileFmt;
        }

        internal static FlyCapture2.ColorProcessingAlgorithm translate(ColorProcessingAlgorithm algorithm)
        {
            // The colour processing algorithm is cast by value in both directions.
            return (FlyCapture2.ColorProcessingAlgorithm)algorithm;
        }

        internal static ColorProcessingAlgorithm translate(FlyCapture2.ColorProcessingAlgorithm algorithm)
        {
            return (ColorProcessingAlgorithm)algorithm;
        }
        #endregion // Saving

        // Translation methods for camera structs
        #region Camera

        internal static FlyCapture2.PCIeBusSpeed translate(PCIeBusSpeed pcieBusSpeed)
        {
            // The PCIe bus speed is cast by value; ToMgd for CameraInfo uses the native-to-managed
            // direction.
            return (FlyCapture2.PCIeBusSpeed)pcieBusSpeed;
        }

        internal static PCIeBusSpeed translate(FlyCapture2.PCIeBusSpeed pcieBusSpeed)
        {
            return (PCIeBusSpeed)pcieBusSpeed;
        }

        internal static FlyCapture2.BusSpeed translate(BusSpeed busSpeed)
        {
            // BusSpeed serves CameraInfo's maximumBusSpeed and FC2Config's isochronous and
            // asynchronous bus speeds in both directions.
            return (FlyCapture2.BusSpeed)busSpeed;
        }

        internal static BusSpeed translate(FlyCapture2.BusSpeed busSpeed)
        {
            return (BusSpeed)busSpeed;
        }

        internal static FlyCapture2.Mode translate(Mode mode)
        {
            // The Format7 mode is used by Format7Info and Format7ImageSettings in both directions.
            return (FlyCapture2.Mode)mode;
        }

        internal static Mode translate(FlyCapture2.Mode mode)
        {
            return (Mode)mode;
        }

        internal static FlyCapture2.BayerTileFormat translate(BayerTileFormat bayerFormat)
        {
            // The Bayer tile format is filled into CameraInfo by the native-to-managed direction.
            return (FlyCapture2.BayerTileFormat)bayerFormat;
        }

        internal static BayerTileFormat translate(FlyCapture2.BayerTileFormat bayerFormat)
        {
            return (BayerTileFormat)bayerFormat;
        }

        internal static FlyCapture2.PixelFormat translate(PixelFormat pixelFormat )
        {
                // PixelFormat serves the GigE and Format7 image settings conversions in both
                // directions.
                return (FlyCapture2.PixelFormat)pixelFormat;
        }

        internal static PixelFormat translate(FlyCapture2.PixelFormat pixelFormat)
        {
                return (PixelFormat)pixelFormat;
        }

        internal static FlyCapture2.VideoMode translate(VideoMode videoMode )
        {
                // The video mode is cast by value with no range check.
                return (FlyCapture2.VideoMode)videoMode;
        }

        internal static VideoMode translate(FlyCapture2.VideoMode videoMode)
        {
                return (VideoMode)videoMode;
        }

        internal static FlyCapture2.FrameRate translate(FrameRate frmRate )
        {
                // The frame rate is cast by value with no range check.
                return (FlyCapture2.FrameRate)frmRate;
        }

        internal static FrameRate translate(FlyCapture2.FrameRate frmRate)
        {
                return (FrameRate)frmRate;
        }

        internal static FlyCapture2.PropertyType translate(PropertyType propertyType )
        {
                // PropertyType fills the type field of camera properties and property info in both
                // directions.
                return (FlyCapture2.PropertyType)propertyType;
        }

        internal static PropertyType translate(FlyCapture2.PropertyType propertyType)
        {
                return (PropertyType)propertyType;
        }

        internal static FlyCapture2.DriverType translate(DriverType driverType )
        {
                // ToMgd for CameraInfo first casts its raw native field to the native DriverType,
                // then calls the reverse overload.
                return (FlyCapture2.DriverType)driverType;
        }

        internal static DriverType translate(FlyCapture2.DriverType driverType)
        {
                return (DriverType)driverType;
        }

        internal static FlyCapture2.InterfaceType translate(InterfaceType interfaceType )
        {
                // InterfaceType is handled the same way as DriverType: the raw CameraInfo field is
                // cast before this pair translates it.
                return (FlyCapture2.InterfaceType)interfaceType;
        }

        internal static InterfaceType translate(FlyCapture2.InterfaceType interfaceType)
        {
                return (InterfaceType)interfaceType;
        }

        internal static FlyCapture2.BandwidthAllocation translate(BandwidthAllocation bandwidthAllocation )
        {
                // The bandwidth allocation is used only by the FC2Config conversions.
                return (FlyCapture2.BandwidthAllocation)bandwidthAllocation;
        }

        internal static BandwidthAllocation translate(FlyCapture2.BandwidthAllocation bandwidthAllocation)
        {
                return (BandwidthAllocation)bandwidthAllocation;
        }

        internal static FlyCapture2.GrabMode translate(GrabMode grabMode)
        {
                // The grab mode is used only by the FC2Config conversions.
                return (FlyCapture2.GrabMode)grabMode;
        }

        internal static GrabMode translate(FlyCapture2.GrabMode grabMode)
        {
                return (GrabMode)grabMode;
        }
        #endregion

        #region Error

        internal static FlyCapture2.ErrorType translate(ErrorType errorType)
        {
                // Error types are matched by numeric value like every other enum pair here.
                return (FlyCapture2.ErrorType)errorType;
        }

        internal static ErrorType translate(FlyCapture2.ErrorType errorType)
        {
                return (ErrorType)errorType;
        }
        #endregion
    
        // Translation methods for managed classes
        #region Camera
        internal static unsafe void ToMgd(FlyCapture2.CameraStats* pNative, CameraStats mgd)
        {
            // Counters are narrowed or converted to uint. Power-up state is a byte flag in which
            // any nonzero value reads as true.
            mgd.imageDropped = (uint)pNative->imageDropped; 
            mgd.imageCorrupt = (uint)pNative->imageCorrupt; 
            mgd.imageXmitFailed = (uint)pNative->imageXmitFailed; 
            mgd.imageDriverDropped = (uint)pNative->imageDriverDropped; 
            mgd.regReadFailed = (uint)pNative->regReadFailed; 
            mgd.regWriteFailed = (uint)pNative->regWriteFailed; 
            mgd.portErrors = (uint)pNative->portErrors; 
            mgd.cameraPowerUp = pNative->cameraPowerUp == 0 ? false : true; 

            // The count is stored before the loop because the loop bound reads mgd.numVoltages,
            // not the native field.
            mgd.numVoltages = (uint)pNative->numVoltages;
            {
                // The struct pointer type serves only as a cursor here. Reads go through float
                // casts and steps go through uint casts, so the cursor moves 4 bytes at a time
                // from the start of cameraVoltages.
                FlyCapture2.CameraStats* pCur = (FlyCapture2.CameraStats*)&pNative->cameraVoltages;
                for (uint i = 0; i < mgd.numVoltages; i++)
                {
                    // Each pass reads one float at the cursor and then advances it by one uint,
                    // which is 4 bytes. With numVoltages 3, floats are read at byte offsets 0, 4
                    // and 8. A count of 0 adds nothing. Values are appended, so entries already in
                    // the list stay in front of them.
                    mgd.cameraVoltages.Add(*(float*)pCur); pCur = (FlyCapture2.CameraStats*)((uint*)pCur+1); 
                }
            }

            // The current count is stored first for the same reason as the voltages: it bounds the
            // loop that follows.
            mgd.numCurrents = (uint)pNative->numCurrents;
            {
                // The cursor starts at the cameraCurrents field and steps 4 bytes per element, in
                // the same way as the voltage loop.
                FlyCapture2.CameraStats* pCur = (FlyCapture2.CameraStats*)&pNative->cameraCurrents;
                for (uint i = 0; i < mgd.numCurrents; i++)
                {
                    // Reads one float per pass and appends it; a count of 0 leaves the list as it
                    // was.
                    mgd.cameraCurrents.Add(*(float*)pCur); pCur = (FlyCapture2.CameraStats*)((uint*)pCur+1); 
                }
            }


            // Temperature and both elapsed-time counters are copied as uint with no unit
            // conversion.
            mgd.temperature = (uint)pNative->temperature; 
            mgd.timeSinceInitialization = (uint)pNative->timeSinceInitialization; 
            mgd.timeSinceBusReset = (uint)pNative->timeSinceBusReset;

            // Fills the TimeStamp object already held in mgd.timeStamp and does not replace it, so
            // that member must be non-null before this call.
            Translate.ToMgd((FlyCapture2.TimeStamp*)&(pNative->timeStamp), mgd.timeStamp);

            // The packet resend counters are copied last, after the time stamp.
            mgd.numResendPacketsRequested = (uint)pNative->numResendPacketsRequested;
            mgd.numResendPacketsReceived = (uint)pNative->numResendPacketsReceived;
        }

        internal static unsafe void ToMgd(FlyCapture2.GigEStreamChannel* pNative, GigEStreamChannel mgd)
        {
            // Interface index, host port, packet size and delay are copied one to one as uint.
            mgd.networkInterfaceIndex = (uint)pNative->networkInterfaceIndex;
            mgd.hostPort = (uint)pNative->hostPort;
            // The native byte flag becomes true for any nonzero value.
            mgd.doNotFragment = pNative->doNotFragment == 0 ? false : true;
            mgd.packetSize = (uint)pNative->packetSize;
            mgd.interPacketDelay = (uint)pNative->interPacketDelay;

            // The address goes through a local because the IP overload returns a new IPAddress by
            // ref. The result is stored back into mgd afterwards.
            IPAddress IPAddr = mgd.destinationIpAddress;
            Translate.ToMgd((FlyCapture2.IPAddress*)&pNative->destinationIpAddress, ref IPAddr);
            mgd.destinationIpAddress = IPAddr;
            mgd.sourcePort = (uint)pNative->sourcePort;
        }

        internal static unsafe void ToMgd(FlyCapture2.GigEConfig* pNative, GigEConfig mgd)
        {
            // GigEConfig carries one flag, and any nonzero native byte enables packet resend.
            mgd.enablePacketResend = pNative->enablePacketResend == 0 ? false : true;
        }

        internal static unsafe void ToMgd(FlyCapture2.GigEImageSettings* pNative, GigEImageSettings mgd)
        {
            // Offsets and size are copied without checks against the step sizes or the maximum
            // dimensions.
            mgd.offsetX = (uint)pNative->offsetX;
            mgd.offsetY = (uint)pNative->offsetY;
            mgd.width = (uint)pNative->width;
            mgd.height = (uint)pNative->height;
            // The native pixel format passes through the PixelFormat translate overload, which is
            // a value cast.
            mgd.pixelFormat = (PixelFormat)Translate.translate((FlyCapture2.PixelFormat)pNative->pixelFormat);
        }

        internal static unsafe void ToMgd(FlyCapture2.GigEImageSettingsInfo* pNative, GigEImageSettingsInfo mgd)
        {
            // Limits and step sizes are copied one to one. The two pixel format bit fields are
            // copied as raw masks and not decoded.
            mgd.maxWidth = (uint)pNative->maxWidth;
            mgd.maxHeight = (uint)pNative->maxHeight;
            mgd.offsetHStepSize = (uint)pNative->offsetHStepSize;
            mgd.offsetVStepSize = (uint)pNative->offsetVStepSize;
            mgd.imageHStepSize = (uint)pNative->imageHStepSize;
            mgd.imageVStepSize = (uint)pNative->imageVStepSize;
            mgd.pixelFormatBitField = (uint)pNative->pixelFormatBitField;
            mgd.vendorPixelFormatBitField = (uint)pNative->vendorPixelFormatBitField;
        }

        internal static unsafe void ToMgd(FlyCapture2.GigEProperty* pNative, GigEProperty mgd)
        {
            // The property type is cast by value, and readable and writable flags are true for any
            // nonzero byte.
            mgd.propType = Translate.translate(pNative->propType);
            mgd.isReadable = pNative->isReadable == 0 ? false : true;
            mgd.isWritable = pNative->isWritable == 0 ? false : true;
            mgd.min = (uint)pNative->min;
            mgd.max = (uint)pNative->max;
            mgd.value = (uint)pNative->value;
        }

        internal static unsafe void ToMgd(FlyCapture2.MACAddress* pNative, ref PhysicalAddress mgd)
        {
            // Copies six bytes in memory order into a new array and builds a new PhysicalAddress
            // from it. Whatever mgd held before is ignored and replaced, which is why the
            // parameter is passed by ref.
            byte[] data = new byte[6];
            for (int ctr = 0; ctr < 6; ++ctr)
            {
                data[ctr] = ((byte*)pNative)[ctr];
            }
            mgd = new PhysicalAddress(data);
        }

        internal static unsafe void ToMgd(FlyCapture2.IPAddress* pNative, ref IPAddress mgd )
        {
            // Copies four bytes in memory order. IPAddress treats the first array byte as the
            // first octet, so stored bytes a, b, c, d read back as the address a.b.c.d. The
            // previous value of mgd is replaced.
            byte[] data = new byte[4];
            for (int ctr = 0; ctr < 4; ++ctr)
            {
                data[ctr] = ((byte*)pNative)[ctr];
            }
            mgd = new IPAddress(data);
        }

        internal static unsafe void ToMgd(FlyCapture2.FC2Version* pNative, FC2Version mgd)
        {
            // Version numbers are copied one to one as uint.
            mgd.major = (uint)pNative->major;
            mgd.minor = (uint)pNative->minor;
            mgd.type = (uint)pNative->type;
            mgd.build = (uint)pNative->build;
        }

        internal static unsafe void ToMgd(FlyCapture2.SystemInfo* pNative, SystemInfo mgd)
        {
            // Both enums go through value casts, and the text fields are inline character arrays
            // read by taking their address.
            mgd.osType = Translate.translate(pNative->osType);
            // Building a string from an sbyte pointer reads bytes up to the first zero byte, so
            // the native field must hold a terminated string.
            mgd.osDescription = new string((sbyte*)&pNative->osDescription);
            mgd.byteOrder = Translate.translate(pNative->byteOrder);
            mgd.systemMemorySize = (uint)pNative->systemMemorySize;
            mgd.cpuDescription = new string((sbyte*)&pNative->cpuDescription);
            mgd.numCpuCores = (uint)pNative->numCpuCores;
            mgd.driverList = new string((sbyte*)&pNative->driverList);
            mgd.libraryList = new string((sbyte*)&pNative->libraryList);
            mgd.gpuDescription = new string((sbyte*)&pNative->gpuDescription);
            mgd.screenWidth = (uint)pNative->screenWidth;
            mgd.screenHeight = (uint)pNative->screenHeight;
        }
        internal static unsafe void ToMgd(FlyCapture2.BMPOption* pNative, BMPOption mgd)
        {
        }

        internal static unsafe void ToMgd(FlyCapture2.JPG2Option* pNative, Jpg2Option mgd)
        {
        }

        internal static unsafe void ToMgd(FlyCapture2.JPEGOption* pNative, JpegOption mgd)
        {
        }

        internal static unsafe void ToMgd(FlyCapture2.TIFFOption* pNative, TiffOption mgd)
        {
        }

        internal static unsafe void ToMgd(FlyCapture2.PGMOption* pNative, PgmOption mgd)
        {
        }

        internal static unsafe void ToMgd(FlyCapture2.PPMOption* pNative, PpmOption mgd)
        {
        }

        internal static unsafe void ToMgd(FlyCapture2.PNGOption* pNative, PngOption mgd)
        {
        }

        internal static unsafe void ToMgd(FlyCapture2.EmbeddedImageInfo* pNative, EmbeddedImageInfo mgd)
        {
            // Ten embedded-info entries are handled in the same way. For each one, the available
            // and onOff flags come from the matching native sub-struct, and any nonzero byte reads
            // as true.
            EmbeddedImageInfoProperty tStamp = mgd.timestamp;
            tStamp.available = pNative->timestamp.available != 0 ? true : false;
            tStamp.onOff = pNative->timestamp.onOff != 0 ? true : false;

            EmbeddedImageInfoProperty gain = mgd.gain;
            gain.available = pNative->gain.available != 0 ? true : false;
            gain.onOff = pNative->gain.onOff != 0 ? true : false;

            EmbeddedImageInfoProperty shutter = mgd.shutter;
            shutter.available = pNative->shutter.available != 0 ? true : false;
            shutter.onOff = pNative->shutter.onOff != 0 ? true : false;

            EmbeddedImageInfoProperty brightness = mgd.brightness;
            brightness.available = pNative->brightness.available != 0 ? true : false;
            brightness.onOff = pNative->brightness.onOff != 0 ? true : false;

            EmbeddedImageInfoProperty exposure = mgd.exposure;
            exposure.available = pNative->exposure.available != 0 ? true : false;
            exposure.onOff = pNative->exposure.onOff != 0 ? true : false;

            EmbeddedImageInfoProperty whiteBalance = mgd.whiteBalance;
            whiteBalance.available = pNative->whiteBalance.available != 0 ? true : false;
            whiteBalance.onOff = pNative->whiteBalance.onOff != 0 ? true : false;

            EmbeddedImageInfoProperty frameCounter = mgd.frameCounter;
            frameCounter.available = pNative->frameCounter.available != 0 ? true : false;
            frameCounter.onOff = pNative->frameCounter.onOff != 0 ? true : false;

            EmbeddedImageInfoProperty strobePattern = mgd.strobePattern;
            strobePattern.available = pNative->strobePattern.available != 0 ? true : false;
            strobePattern.onOff = pNative->strobePattern.onOff != 0 ? true : false;

            EmbeddedImageInfoProperty GPIOPinState = mgd.GPIOPinState;
            GPIOPinState.available = pNative->GPIOPinState.available != 0 ? true : false;
            GPIOPinState.onOff = pNative->GPIOPinState.onOff != 0 ? true : false;

            EmbeddedImageInfoProperty ROIPosition = mgd.ROIPosition;
            ROIPosition.available = pNative->ROIPosition.available != 0 ? true : false;
            ROIPosition.onOff = pNative->ROIPosition.onOff != 0 ? true : false;
        }

        internal static unsafe void ToMgd(FlyCapture2.EmbeddedImageInfoProperty* pNative, EmbeddedImageInfoProperty mgd)
        {
            // Converts a single embedded-info entry with the same nonzero-is-true rule used by the
            // struct-wide overload.
            mgd.available = pNative->available != 0 ? true : false;
            mgd.onOff = pNative->onOff != 0 ? true : false;
        }

        internal static unsafe void ToMgd(FlyCapture2.LUTData* pNative, LutData mgd)
        {
            // Supported and enabled are byte flags, and the table dimensions are copied as uint.
            mgd.supported = pNative->supported != 0 ? true : false;
            mgd.enabled = pNative->enabled != 0 ? true : false;
            mgd.numBanks = (uint)pNative->numBanks;
            mgd.numChannels = (uint)pNative->numChannels;
            mgd.inputBitDepth = (uint)pNative->inputBitDepth;
            mgd.outputBitDepth = (uint)pNative->outputBitDepth;
            mgd.numEntries = (uint)pNative->numEntries;
        }

        internal static unsafe void ToMgd(FlyCapture2.ImageMetadata* pNative, ImageMetadata mgd)
        {
            // The ten embedded values are copied as raw uint words and not decoded.
            mgd.embeddedTimeStamp = (uint)pNative->embeddedTimeStamp;
            mgd.embeddedGain = (uint)pNative->embeddedGain;
            mgd.embeddedShutter = (uint)pNative->embeddedShutter;
            mgd.embeddedBrightness = (uint)pNative->embeddedBrightness;
            mgd.embeddedExposure = (uint)pNative->embeddedExposure;
            mgd.embeddedWhiteBalance = (uint)pNative->embeddedWhiteBalance;
            mgd.embeddedFrameCounter = (uint)pNative->embeddedFrameCounter;
            mgd.embeddedStrobePattern = (uint)pNative->embeddedStrobePattern;
            mgd.embeddedGPIOPinState = (uint)pNative->embeddedGPIOPinState;
            mgd.embeddedROIPosition = (uint)pNative->embeddedROIPosition;
        }

        internal static unsafe void ToMgd(FlyCapture2.CameraInfo* pNative, CameraInfo mgd)
        {
            // The four locals start as null because ref arguments must be definitely assigned;
            // each callee replaces its local with a new object.
            PhysicalAddress pa = null;
            IPAddress ipAddr1 = null;
            IPAddress ipAddr2 = null;
            IPAddress ipAddr3 = null;

            mgd.serialNumber = (uint)pNative->serialNumber;
            // The raw interface and driver fields are cast to the native enums before the
            // value-cast translate overloads convert them.
            mgd.interfaceType = Translate.translate((FlyCapture2.InterfaceType)pNative->interfaceType);
            mgd.driverType = Translate.translate((FlyCapture2.DriverType)pNative->driverType);
            mgd.isColorCamera = pNative->isColorCamera == 0 ? false : true;
            // Each text field is an inline terminated character array, read up to its first zero
            // byte.
            mgd.modelName = new string((sbyte*)&pNative->modelName);
            mgd.vendorName = new string((sbyte*)&pNative->vendorName);
            mgd.sensorInfo = new string((sbyte*)&pNative->sensorInfo);
            mgd.sensorResolution = new string((sbyte*)&pNative->sensorResolution);
            mgd.driverName = new string((sbyte*)&pNative->driverName);
            mgd.firmwareVersion = new string((sbyte*)&pNative->firmwareVersion);
            mgd.firmwareBuildTime = new string((sbyte*)&pNative->firmwareBuildTime);
            mgd.maximumBusSpeed = Translate.translate(pNative->maximumBusSpeed);
            mgd.pcieBusSpeed = Translate.translate(pNative->pcieBusSpeed);
            mgd.bayerTileFormat = Translate.translate(pNative->bayerTileFormat);
            mgd.busNumber = pNative->busNumber;
            mgd.nodeNumber = pNative->nodeNumber;
            // The managed iidcVersion field is filled from the native iidcVer field.
            mgd.iidcVersion = (uint)pNative->iidcVer;
            mgd.gigEMajorVersion = (uint)pNative->gigEMajorVersion;
            mgd.gigEMinorVersion = (uint)pNative->gigEMinorVersion;
            mgd.userDefinedName = new string((sbyte*)&pNative->userDefinedName);
            mgd.xmlURL1 = new string((sbyte*)&pNative->xmlURL1);
            mgd.xmlURL2 = new string((sbyte*)&pNative->xmlURL2);
            // The MAC, IP, subnet and gateway objects are built first and then assigned to mgd,
            // because the address overloads hand back new objects through ref.
            Translate.ToMgd((FlyCapture2.MACAddress*)&pNative->macAddress, ref pa);
            Translate.ToMgd((FlyCapture2.IPAddress*)&pNative->ipAddress, ref ipAddr1);
            Translate.ToMgd((FlyCapture2.IPAddress*)&pNative->subnetMask, ref ipAddr2);
            Translate.ToMgd((FlyCapture2.IPAddress*)&pNative->defaultGateway, ref ipAddr3);
            mgd.macAddress = pa;
            mgd.ipAddress = ipAddr1;
            mgd.subnetMask = ipAddr2;
            mgd.defaultGateway = ipAddr3;
            // Unlike the address fields above, the application IP address stays a raw uint and is
            // not converted to IPAddress.
            mgd.ccpStatus = (uint)pNative->ccpStatus;
            mgd.applicationIPAddress = (uint)pNative->applicationIPAddress;
            mgd.applicationPort = (uint)pNative->applicationPort;
        }

        internal static unsafe void ToMgd(FlyCapture2.ConfigROM* pNative, ConfigROM mgd)
        {
            // Vendor, chip and unit identifiers are copied one to one as uint. The native
            // vendorUniqueInfo_N fields map to the managed vendorUniqueInfoN fields.
            mgd.nodeVendorId = (uint)pNative->nodeVendorId;
            mgd.chipIdHi = (uint)pNative->chipIdHi;
            mgd.chipIdLo = (uint)pNative->chipIdLo;
            mgd.unitSpecId = (uint)pNative->unitSpecId;
            mgd.unitSWVer = (uint)pNative->unitSWVer;
            mgd.unitSubSWVer = (uint)pNative->unitSubSWVer;
            mgd.vendorUniqueInfo0 = (uint)pNative->vendorUniqueInfo_0;
            mgd.vendorUniqueInfo1 = (uint)pNative->vendorUniqueInfo_1;
            mgd.vendorUniqueInfo2 = (uint)pNative->vendorUniqueInfo_2;
            mgd.vendorUniqueInfo3 = (uint)pNative->vendorUniqueInfo_3;
            // The keyword is read from an inline character array up to its first zero byte.
            mgd.keyword = new string((sbyte*)&pNative->keyword);
        }

        internal static unsafe void ToMgd(FlyCapture2.TimeStamp* pNative, TimeStamp mgd)
        {
            // Seconds are widened to long, and the sub-second and cycle fields are copied as uint.
            mgd.seconds = (long)pNative->seconds;
            mgd.microSeconds = (uint)pNative->microSeconds;
            mgd.cycleSeconds = (uint)pNative->cycleSeconds;
            mgd.cycleCount = (uint)pNative->cycleCount;
            mgd.cycleOffset = (uint)pNative->cycleOffset;
        }
        #endregion // Camera

        #region Format7

        internal static unsafe void ToMgd(FlyCapture2.Format7PacketInfo* pNative, Format7PacketInfo mgd)
        {
            // The three packet-size figures are copied as uint with no relation checked between
            // them.
            mgd.recommendedBytesPerPacket = (uint)pNative->recommendedBytesPerPacket;
            mgd.maxBytesPerPacket = (uint)pNative->maxBytesPerPacket;
            mgd.unitBytesPerPacket = (uint)pNative->unitBytesPerPacket;
        }

        internal static unsafe void ToMgd(FlyCapture2.Format7Info* pNative, Format7Info mgd)
        {
            // The mode goes through the value cast, and the bit fields and packet limits are
            // copied raw.
            mgd.mode = Translate.translate(pNative->mode);
            mgd.maxWidth = (uint)pNative->maxWidth;
            mgd.maxHeight = (uint)pNative->maxHeight;
            mgd.offsetHStepSize = (uint)pNative->offsetHStepSize;
            mgd.offsetVStepSize = (uint)pNative->offsetVStepSize;
            mgd.imageHStepSize = (uint)pNative->imageHStepSize;
            mgd.imageVStepSize = (uint)pNative->imageVStepSize;
            mgd.pixelFormatBitField = (uint)pNative->pixelFormatBitField;
            mgd.vendorPixelFormatBitField = (uint)pNative->vendorPixelFormatBitField;
            mgd.packetSize = (uint)pNative->packetSize;
            mgd.minPacketSize = (uint)pNative->minPacketSize;
            mgd.maxPacketSize = (uint)pNative->maxPacketSize;
            // The percentage is copied as a number without conversion.
            mgd.percentage = pNative->percentage;
        }

        internal static unsafe void ToMgd(FlyCapture2.Format7ImageSettings* pNative, Format7ImageSettings mgd)
        {
            // The mode and pixel format go through value casts, and the region fields are copied
            // as uint.
            mgd.mode = Translate.translate(pNative->mode);
            mgd.offsetX = (uint)pNative->offsetX;
            mgd.offsetY = (uint)pNative->offsetY;
            mgd.width = (uint)pNative->width;
            mgd.height = (uint)pNative->height;
            mgd.pixelFormat = Translate.translate(pNative->pixelFormat);
        }
        #endregion // Format7

        #region Strobe
        internal static unsafe void ToMgd(FlyCapture2.StrobeControl* pNative, StrobeControl mgd)
        {
            // Source and polarity become uint, onOff is true for any nonzero byte, and delay and
            // duration are copied without conversion.
            mgd.source = (uint)pNative->source;
            mgd.onOff = pNative->onOff == 0 ? false : true;
            mgd.polarity = (uint)pNative->polarity;
            mgd.delay = pNative->delay;
            mgd.duration = pNative->duration;
        }

        internal static unsafe void ToMgd(FlyCapture2.StrobeInfo* pNative, StrobeInfo mgd)
        {
            // Each supported flag reads as true when its native byte is nonzero; the minimum and
            // maximum are copied as they are.
            mgd.source = (uint)pNative->source;
            mgd.present = pNative->present == 0 ? false : true;
            mgd.readOutSupported = pNative->readOutSupported == 0 ? false : true;
            mgd.onOffSupported = pNative->onOffSupported == 0 ? false : true;
            mgd.polaritySupported = pNative->polaritySupported == 0 ? false : true;
            mgd.minValue = pNative->minValue;
            mgd.maxValue = pNative->maxValue;
        }

        internal static unsafe void ToMgd(FlyCapture2.TriggerMode* pNative, TriggerMode mgd)
        {
            // Polarity, source, mode and parameter are copied as uint, and onOff is a
            // nonzero-is-true byte.
            mgd.onOff = pNative->onOff == 0 ? false : true;
            mgd.polarity = (uint)pNative->polarity;
            mgd.source = (uint)pNative->source;
            mgd.mode = (uint)pNative->mode;
            mgd.parameter = (uint)pNative->parameter;
        }

        internal static unsafe void ToMgd(FlyCapture2.TriggerModeInfo* pNative, TriggerModeInfo mgd)
        {
            // The five capability flags are byte tests, and sourceMask and modeMask are kept as
            // raw bit masks.
            mgd.present = pNative->present == 0 ? false : true;
            mgd.readOutSupported = pNative->readOutSupported == 0 ? false : true;
            mgd.onOffSupported = pNative->onOffSupported == 0 ? false : true;
            mgd.polaritySupported = pNative->polaritySupported == 0 ? false : true;
            mgd.valueReadable = pNative->valueReadable == 0 ? false : true;
            mgd.sourceMask = (uint)pNative->sourceMask;
            mgd.softwareTriggerSupported = pNative->softwareTriggerSupported == 0 ? false : true;
            mgd.modeMask = (uint)pNative->modeMask;
        }
        #endregion // Strobe

        #region Property
        internal static unsafe void ToMgd(FlyCapture2.Property* pNative, CameraProperty mgd)
        {
            // The property type is cast by value, the mode flags are nonzero-is-true bytes, and
            // the two raw values become uint.
            mgd.type = Translate.translate(pNative->type);
            mgd.present = pNative->present == 0 ? false : true;
            mgd.absControl = pNative->absControl == 0 ? false : true;
            mgd.onePush = pNative->onePush == 0 ? false : true;
            mgd.onOff = pNative->onOff == 0 ? false : true;
            mgd.autoManualMode = pNative->autoManualMode == 0 ? false : true;
            mgd.valueA = (uint)pNative->valueA;
            mgd.valueB = (uint)pNative->valueB;
            // The absolute value is copied as it is, with no scaling.
            mgd.absValue = pNative->absValue;
        }

        internal static unsafe void ToMgd(FlyCapture2.PropertyInfo* pNative, CameraPropertyInfo mgd)
        {
            // The capability flags use the nonzero-is-true rule, and the integer and absolute
            // ranges are copied as they are.
            mgd.type = Translate.translate(pNative->type);
            mgd.present = pNative->present == 0 ? false : true;
            mgd.autoSupported = pNative->autoSupported == 0 ? false : true;
            mgd.manualSupported = pNative->manualSupported == 0 ? false : true;
            mgd.onOffSupported = pNative->onOffSupported == 0 ? false : true;
            mgd.onePushSupported = pNative->onePushSupported == 0 ? false : true;
            mgd.absValSupported = pNative->absValSupported == 0 ? false : true;
            mgd.readOutSupported = pNative->readOutSupported == 0 ? false : true;
            mgd.min = (uint)pNative->min;
            mgd.max = (uint)pNative->max;
            mgd.absMin = pNative->absMin;
            mgd.absMax = pNative->absMax;
            // Units and their abbreviation are inline terminated character arrays, read by taking
            // the field address.
            mgd.units = new string((sbyte*)&(pNative->pUnits));
            mgd.unitAbbr = new string((sbyte*)&(pNative->pUnitAbbr));
        }
        #endregion // Property

        #region Config

        internal static unsafe void ToMgd(FlyCapture2.FC2Config* pNative, FC2Config mgd)
        {
            // The buffer and notification counts become uint, and the grab timeout is copied
            // without conversion.
            mgd.numBuffers = (uint)pNative->numBuffers;
            mgd.numImageNotifications = (uint)pNative->numImageNotifications;
            mgd.minNumImageNotifications = (uint)pNative->minNumImageNotifications;
            mgd.grabTimeout = pNative->grabTimeout;
            // The grab mode, both bus speeds and the bandwidth allocation all go through the
            // value-cast translate overloads.
            mgd.grabMode = Translate.translate(pNative->grabMode);
            mgd.highPerformanceRetrieveBuffer = pNative->highPerformanceRetrieveBuffer == 0 ? false : true;
            mgd.isochBusSpeed = Translate.translate(pNative->isochBusSpeed);
            mgd.asyncBusSpeed = Translate.translate(pNative->asyncBusSpeed);
            mgd.bandwidthAllocation = Translate.translate(pNative->bandwidthAllocation);
            mgd.registerTimeoutRetries = (uint)pNative->registerTimeoutRetries;
            mgd.registerTimeout = (uint)pNative->registerTimeout;
        }
        #endregion // Config

        // Translation methods for native structs
        #region Camera
        internal static unsafe void ToNative(GigEStreamChannel mgd, FlyCapture2.GigEStreamChannel* pNative )
        {
        // Writes into native memory owned by the caller. Flags are stored as exactly 1 for true
        // and 0 for false.
        pNative->networkInterfaceIndex = (uint)mgd.networkInterfaceIndex;
        pNative->hostPort = (uint)mgd.hostPort;
        pNative->doNotFragment = mgd.doNotFragment ? (byte)0x1 : (byte)0x0;
        pNative->packetSize = (uint)mgd.packetSize;
        pNative->interPacketDelay = (uint)mgd.interPacketDelay;

        // Convert the C# IpAddress into a byte array 
        byte[] IpAddr = mgd.destinationIpAddress.GetAddressBytes();

        // Copy the four bytes of the array into the four byte structure of the C++ IPAddress
        for (int i = 0; i < 4; i++)
        {
            ((byte*)&pNative->destinationIpAddress)[i] = IpAddr[i];
        }

        // The source port is written after the destination address bytes.
        pNative->sourcePort = (uint)mgd.sourcePort;
        } 

        internal static unsafe void ToNative(GigEConfig mgd, FlyCapture2.GigEConfig* pNative)
        {
            // The resend flag is stored as exactly 1 or 0.
            pNative->enablePacketResend = mgd.enablePacketResend ? (byte)0x1 : (byte)0x0;
        }

        internal static unsafe void ToNative(GigEImageSettings mgd, FlyCapture2.GigEImageSettings* pNative)
        {
            // The region is written as given, with no check against the camera's step sizes.
            pNative->offsetX = (uint)mgd.offsetX;
            pNative->offsetY = (uint)mgd.offsetY;
            pNative->width = (uint)mgd.width;
            pNative->height = (uint)mgd.height;
            // The pixel format is converted by value cast into the native enum.
            pNative->pixelFormat = Translate.translate(mgd.pixelFormat);
        }

        internal static unsafe void ToNative(GigEImageSettingsInfo mgd, FlyCapture2.GigEImageSettingsInfo* pNative)
        {
            // Limits, step sizes and both raw pixel format masks are written one to one.
            pNative->maxWidth = (uint)mgd.maxWidth;
            pNative->maxHeight = (uint)mgd.maxHeight;
            pNative->offsetHStepSize = (uint)mgd.offsetHStepSize;
            pNative->offsetVStepSize = (uint)mgd.offsetVStepSize;
            pNative->imageHStepSize = (uint)mgd.imageHStepSize;
            pNative->imageVStepSize = (uint)mgd.imageVStepSize;
            pNative->pixelFormatBitField = (uint)mgd.pixelFormatBitField;
            pNative->vendorPixelFormatBitField = (uint)mgd.vendorPixelFormatBitField;
        }

        internal static unsafe void ToNative(GigEProperty mgd, FlyCapture2.GigEProperty* pNative)
        {
            // The property type is cast by value, the flags are written as 1 or 0, and the range
            // and value are written as uint.
            pNative->propType = Translate.translate(mgd.propType);
            pNative->isReadable = mgd.isReadable ? (byte)0x1 : (byte)0x0;
            pNative->isWritable = mgd.isWritable ? (byte)0x1 : (byte)0x0;
            pNative->min = (uint)mgd.min;
            pNative->max = (uint)mgd.max;
            pNative->value = (uint)mgd.value;
        }

        /// <summary>
        /// Writes six bytes in array order, first byte at the lowest address, which is the order
        /// ToMgd reads them back. An array shorter than six bytes makes the loop throw
        /// IndexOutOfRangeException.
        /// </summary>
        internal static unsafe void ToNative(PhysicalAddress mgd, FlyCapture2.MACAddress* pNative)
        {
            // Convert the C# MACAddress into a byte array 
            byte[] Mac = mgd.GetAddressBytes();

            // Copy the six bytes of the array into the six byte structure of the C++ MACAddress
            for (int i = 0; i < 6; i++)
            {
                ((byte*)pNative)[i] = Mac[i];
            }
        }

        /// <summary>
        /// For an IPv4 address GetAddressBytes returns four bytes, and they are written first octet
        /// first, so ToMgd rebuilds the same address.
        /// </summary>
        internal static unsafe void ToNative(IPAddress mgd, FlyCapture2.IPAddress* pNative)
        {
            // Convert the C# IpAddress into a byte array 
            byte[] IpAddr = mgd.GetAddressBytes();

            // Copy the four bytes of the array into the four byte structure of the C++ IPAddress
            for (int i = 0; i < 4; i++)
            {
                ((byte*)pNative)[i] = IpAddr[i];
            }
        }
        internal static unsafe void ToNative(H264Option mgd, FlyCapture2.H264Option* pNative)
        {
            // The H.264 frame rate, frame size and bitrate are copied field for field.
            pNative->frameRate = mgd.frameRate;
            pNative->width = mgd.width;
            pNative->height = mgd.height;
            pNative->bitrate = mgd.bitrate;
        }

        internal static unsafe void ToNative(MJPGOption mgd, FlyCapture2.MJPGOption* pNative)
        {
            // The MJPEG frame rate and quality are copied without range checks.
            pNative->frameRate = mgd.frameRate;
            pNative->quality = mgd.quality;
        }
        
        internal static unsafe void ToNative(AviOption mgd, FlyCapture2.AVIOption* pNative)
        {
            pNative->frameRate = mgd.frameRate;
        }        internal static unsafe void ToNative(BMPOption mgd, FlyCapture2.BMPOption* pNative)
        {
            // The 8-bit indexed-colour setting is copied as it is.
            pNative->indexedColor_8bit = mgd.indexedColor_8bit;
        }

        internal static unsafe void ToNative(Jpg2Option mgd, FlyCapture2.JPG2Option* pNative)
        {
            // The quality is written as uint with no range check.
            pNative->quality = (uint)mgd.quality;
        }

        internal static unsafe void ToNative(JpegOption mgd, FlyCapture2.JPEGOption* pNative)
        {
            // The progressive setting is copied as it is, and quality is written as uint.
            pNative->progressive = mgd.progressive;
            pNative->quality = (uint)mgd.quality;
        }

        internal static unsafe void ToNative(TiffOption mgd, FlyCapture2.TIFFOption* pNative)
        {
            // The compression method is the only field and is converted by value cast.
            pNative->compression = Translate.translate(mgd.compression);
        }

        internal static unsafe void ToNative(PgmOption mgd, FlyCapture2.PGMOption* pNative)
        {
            // The binary-file setting is copied as it is.
            pNative->binaryFile = mgd.binaryFile;
        }

        internal static unsafe void ToNative(PpmOption mgd, FlyCapture2.PPMOption* pNative)
        {
            // The binary-file setting is copied as it is, as for PGM.
            pNative->binaryFile = mgd.binaryFile;
        }

        internal static unsafe void ToNative(PngOption mgd, FlyCapture2.PNGOption* pNative)
        {
            // Interlacing is copied, and the compression level is written as uint without
            // clamping.
            pNative->interlaced = mgd.interlaced;
            pNative->compressionLevel = (uint)mgd.compressionLevel;
        }

        internal static unsafe void ToNative(EmbeddedImageInfo mgd, FlyCapture2.EmbeddedImageInfo* pNative)
        {
            // For each of the ten entries, available and onOff are written as 1 or 0 into the
            // matching native sub-struct.
            EmbeddedImageInfoProperty tStamp = mgd.timestamp;
            pNative->timestamp.available = tStamp.available == true ? (byte)0x1 : (byte)0x0;
            pNative->timestamp.onOff = tStamp.onOff == true ? (byte)0x1 : (byte)0x0;

            EmbeddedImageInfoProperty gain = mgd.gain;
            pNative->gain.available = gain.available == true ? (byte)0x1 : (byte)0x0;
            pNative->gain.onOff = gain.onOff == true ? (byte)0x1 : (byte)0x0;

            EmbeddedImageInfoProperty shutter = mgd.shutter;
            pNative->shutter.available = shutter.available == true ? (byte)0x1 : (byte)0x0;
            pNative->shutter.onOff = shutter.onOff == true ? (byte)0x1 : (byte)0x0;

            EmbeddedImageInfoProperty brightness = mgd.brightness;
            pNative->brightness.available = brightness.available == true ? (byte)0x1 : (byte)0x0;
            pNative->brightness.onOff = brightness.onOff == true ? (byte)0x1 : (byte)0x0;

            EmbeddedImageInfoProperty exposure = mgd.exposure;
            pNative->exposure.available = exposure.available == true ? (byte)0x1 : (byte)0x0;
            pNative->exposure.onOff = exposure.onOff == true ? (byte)0x1 : (byte)0x0;

            EmbeddedImageInfoProperty whiteBalance = mgd.whiteBalance;
            pNative->whiteBalance.available = whiteBalance.available == true ? (byte)0x1 : (byte)0x0;
            pNative->whiteBalance.onOff = whiteBalance.onOff == true ? (byte)0x1 : (byte)0x0;

            EmbeddedImageInfoProperty frameCounter = mgd.frameCounter;
            pNative->frameCounter.available = frameCounter.available == true ? (byte)0x1 : (byte)0x0;
            pNative->frameCounter.onOff = frameCounter.onOff == true ? (byte)0x1 : (byte)0x0;

            EmbeddedImageInfoProperty strobePattern = mgd.strobePattern;
            pNative->strobePattern.available = strobePattern.available == true ? (byte)0x1 : (byte)0x0;
            pNative->strobePattern.onOff = strobePattern.onOff == true ? (byte)0x1 : (byte)0x0;

            EmbeddedImageInfoProperty GPIOPinState = mgd.GPIOPinState;
            pNative->GPIOPinState.available = GPIOPinState.available == true ? (byte)0x1 : (byte)0x0;
            pNative->GPIOPinState.onOff = GPIOPinState.onOff == true ? (byte)0x1 : (byte)0x0;

            EmbeddedImageInfoProperty ROIPosition = mgd.ROIPosition;
            pNative->ROIPosition.available = ROIPosition.available == true ? (byte)0x1 : (byte)0x0;
            pNative->ROIPosition.onOff = ROIPosition.onOff == true ? (byte)0x1 : (byte)0x0;
        }

        internal static unsafe void ToNative(EmbeddedImageInfoProperty mgd, FlyCapture2.EmbeddedImageInfoProperty* pNative)
        {
            // A single entry is written with the same 1 or 0 encoding as the struct-wide overload.
            pNative->available = mgd.available == true ? (byte)0x1 : (byte)0x0;
            pNative->onOff = mgd.onOff == true ? (byte)0x1 : (byte)0x0;
        }

        internal static unsafe void ToNative(LutData mgd, FlyCapture2.LUTData* pNative)
        {
            // The flags are written as 1 or 0, and the table dimensions as uint.
            pNative->supported = mgd.supported ? (byte)0x1 : (byte)0x0;
            pNative->enabled = mgd.enabled ? (byte)0x1 : (byte)0x0;
            pNative->numBanks = (uint)mgd.numBanks;
            pNative->numChannels = (uint)mgd.numChannels;
            pNative->inputBitDepth = (uint)mgd.inputBitDepth;
            pNative->outputBitDepth = (uint)mgd.outputBitDepth;
            pNative->numEntries = (uint)mgd.numEntries;
        }

        internal static unsafe void ToNative(ImageMetadata mgd, FlyCapture2.ImageMetadata* pNative)
        {
            // All ten embedded values are written back as raw uint words.
            pNative->embeddedTimeStamp = (uint)mgd.embeddedTimeStamp;
            pNative->embeddedGain = (uint)mgd.embeddedGain;
            pNative->embeddedShutter = (uint)mgd.embeddedShutter;
            pNative->embeddedBrightness = (uint)mgd.embeddedBrightness;
            pNative->embeddedExposure = (uint)mgd.embeddedExposure;
            pNative->embeddedWhiteBalance = (uint)mgd.embeddedWhiteBalance;
            pNative->embeddedFrameCounter = (uint)mgd.embeddedFrameCounter;
            pNative->embeddedStrobePattern = (uint)mgd.embeddedStrobePattern;
            pNative->embeddedGPIOPinState = (uint)mgd.embeddedGPIOPinState;
            pNative->embeddedROIPosition = (uint)mgd.embeddedROIPosition;
        }

        internal static unsafe void ToNative(CameraInfo mgd, FlyCapture2.CameraInfo* pNative)
        {
            pNative->isColorCamera = mgd.isColorCamera ? (byte)0x1 : (byte)0x0;
        }

        internal static unsafe void ToNative(ConfigROM mgd, FlyCapture2.ConfigROM* pNative)
        {
            pNative->chipIdLo = (uint)mgd.chipIdLo;
        }

        internal static unsafe void ToNative(TimeStamp mgd, FlyCapture2.TimeStamp* pNative)
        {
            // Seconds are assigned directly, and the remaining fields are written as uint.
            pNative->seconds = mgd.seconds;
            pNative->microSeconds = (uint)mgd.microSeconds;
            pNative->cycleSeconds = (uint)mgd.cycleSeconds;
            pNative->cycleCount = (uint)mgd.cycleCount;
            pNative->cycleOffset = (uint)mgd.cycleOffset;
        }
        #endregion // Camera

        #region Format7
        internal static unsafe void ToNative(Format7PacketInfo mgd, FlyCapture2.Format7PacketInfo* pNative)
        {
            // The packet-size figures are written as uint with no consistency check.
            pNative->recommendedBytesPerPacket = (uint)mgd.recommendedBytesPerPacket;
            pNative->maxBytesPerPacket = (uint)mgd.maxBytesPerPacket;
            pNative->unitBytesPerPacket = (uint)mgd.unitBytesPerPacket;
        }

        internal static unsafe void ToNative(Format7Info mgd, FlyCapture2.Format7Info* pNative)
        {
            // The mode goes through the value cast, and every limit and mask is written one to
            // one.
            pNative->mode = Translate.translate(mgd.mode);
            pNative->maxWidth = (uint)mgd.maxWidth;
            pNative->maxHeight = (uint)mgd.maxHeight;
            pNative->offsetHStepSize = (uint)mgd.offsetHStepSize;
            pNative->offsetVStepSize = (uint)mgd.offsetVStepSize;
            pNative->imageHStepSize = (uint)mgd.imageHStepSize;
            pNative->imageVStepSize = (uint)mgd.imageVStepSize;
            pNative->pixelFormatBitField = (uint)mgd.pixelFormatBitField;
            pNative->vendorPixelFormatBitField = (uint)mgd.vendorPixelFormatBitField;
            pNative->packetSize = (uint)mgd.packetSize;
            pNative->minPacketSize = (uint)mgd.minPacketSize;
            pNative->maxPacketSize = (uint)mgd.maxPacketSize;
            // The percentage is written without conversion.
            pNative->percentage = mgd.percentage;
        }

        internal static unsafe void ToNative(Format7ImageSettings mgd, FlyCapture2.Format7ImageSettings* pNative)
        {
            // The mode and pixel format go through value casts, and the region is written as
            // given.
            pNative->mode = Translate.translate(mgd.mode);
            pNative->offsetX = (uint)mgd.offsetX;
            pNative->offsetY = (uint)mgd.offsetY;
            pNative->width = (uint)mgd.width;
            pNative->height = (uint)mgd.height;
            pNative->pixelFormat = Translate.translate(mgd.pixelFormat);
        }
        #endregion // Format7

        #region Strobe
        internal static unsafe void ToNative(StrobeControl mgd, FlyCapture2.StrobeControl* pNative)
        {
            // The flag is written as 1 or 0, and the delay and duration are written without
            // conversion.
            pNative->source = (uint)mgd.source;
            pNative->onOff = mgd.onOff ? (byte)0x1 : (byte)0x0;
            pNative->polarity = (uint)mgd.polarity;
            pNative->delay = mgd.delay;
            pNative->duration = mgd.duration;
        }

        internal static unsafe void ToNative(StrobeInfo mgd, FlyCapture2.StrobeInfo* pNative)
        {
            // Each capability flag becomes 1 or 0, and the range is written as it is.
            pNative->source = (uint)mgd.source;
            pNative->present = mgd.present ? (byte)0x1 : (byte)0x0;
            pNative->readOutSupported = mgd.readOutSupported ? (byte)0x1 : (byte)0x0;
            pNative->onOffSupported = mgd.onOffSupported ? (byte)0x1 : (byte)0x0;
            pNative->polaritySupported = mgd.polaritySupported ? (byte)0x1 : (byte)0x0;
            pNative->minValue = mgd.minValue;
            pNative->maxValue = mgd.maxValue;
        }

        internal static unsafe void ToNative(TriggerMode mgd, FlyCapture2.TriggerMode* pNative)
        {
            // OnOff becomes 1 or 0, polarity and source are cast to uint, and mode and parameter
            // are assigned directly.
            pNative->onOff = mgd.onOff ? (byte)0x1 : (byte)0x0;
            pNative->polarity = (uint)mgd.polarity;
            pNative->source = (uint)mgd.source;
            pNative->mode = mgd.mode;
            pNative->parameter = mgd.parameter;
        }

        internal static unsafe void ToNative(TriggerModeInfo mgd, FlyCapture2.TriggerModeInfo* pNative)
        {
            // The capability flags become 1 or 0, and both masks are written as raw uint.
            pNative->present = mgd.present ? (byte)0x1 : (byte)0x0;
            pNative->readOutSupported = mgd.readOutSupported ? (byte)0x1 : (byte)0x0;
            pNative->onOffSupported = mgd.onOffSupported ? (byte)0x1 : (byte)0x0;
            pNative->polaritySupported = mgd.polaritySupported ? (byte)0x1 : (byte)0x0;
            pNative->valueReadable = mgd.valueReadable ? (byte)0x1 : (byte)0x0;
            pNative->sourceMask = (uint)mgd.sourceMask;
            pNative->softwareTriggerSupported = mgd.softwareTriggerSupported ? (byte)0x1 : (byte)0x0;
            pNative->modeMask = (uint)mgd.modeMask;
        }
        #endregion // Strobe

        #region Property
        internal static unsafe void ToNative(CameraProperty mgd, FlyCapture2.Property* pNative)
        {
            // The property type is cast by value, the mode flags become 1 or 0, and the values are
            // written as given.
            pNative->type = Translate.translate(mgd.type);
            pNative->present = mgd.present ? (byte)0x1 : (byte)0x0;
            pNative->absControl = mgd.absControl ? (byte)0x1 : (byte)0x0;
            pNative->onePush = mgd.onePush ? (byte)0x1 : (byte)0x0;
            pNative->onOff = mgd.onOff ? (byte)0x1 : (byte)0x0;
            pNative->autoManualMode = mgd.autoManualMode ? (byte)0x1 : (byte)0x0;
            pNative->valueA = (uint)mgd.valueA;
            pNative->valueB = (uint)mgd.valueB;
            pNative->absValue = mgd.absValue;
        }

        internal static unsafe void ToNative(CameraPropertyInfo mgd, FlyCapture2.PropertyInfo* pNative)
        {
            // The capability flags become 1 or 0, and both ranges are copied before the unit
            // strings are handled.
            pNative->type = Translate.translate(mgd.type);
            pNative->present = mgd.present ? (byte)0x1 : (byte)0x0;
            pNative->autoSupported = mgd.autoSupported ? (byte)0x1 : (byte)0x0;
            pNative->manualSupported = mgd.manualSupported ? (byte)0x1 : (byte)0x0;
            pNative->onOffSupported = mgd.onOffSupported ? (byte)0x1 : (byte)0x0;
            pNative->onePushSupported = mgd.onePushSupported ? (byte)0x1 : (byte)0x0;
            pNative->absValSupported = mgd.absValSupported ? (byte)0x1 : (byte)0x0;
            pNative->readOutSupported = mgd.readOutSupported ? (byte)0x1 : (byte)0x0;
            pNative->min = (uint)mgd.min;
            pNative->max = (uint)mgd.max;
            pNative->absMin = mgd.absMin;
            pNative->absMax = mgd.absMax;
            // StringToHGlobalAnsi allocates unmanaged memory holding a zero-terminated ANSI copy
            // of each managed string. Both buffers must be released with FreeHGlobal once copied.
            sbyte* pUnitsTemp = (sbyte*)Marshal.StringToHGlobalAnsi(mgd.units).ToPointer();
            sbyte* pAbbrLengthTemp = (sbyte*)Marshal.StringToHGlobalAnsi(mgd.unitAbbr).ToPointer();
            // The destination pointers address the inline character arrays inside the native
            // struct, so the copied text lives in the struct itself.
            sbyte* fixedPUnits = (sbyte*)&pNative->pUnits, pAbbrLength = (sbyte*)&pNative->pUnitAbbr;

            // Calculate the length of the string currently in the buffer
            int bufferSize;
            // The limit passed to strcpy_s is the size of the destination field, not the length
            // of the text already in it, so a new string is accepted whenever it fits the field.
            sbyte* ptr = fixedPUnits;
            while (*ptr != 0)
            {
                ++ptr;
            }
            // The limit is the unmanaged size of the inline units field.
            bufferSize = Marshal.SizeOf(pNative->pUnits);
            // Copies the units text into the inline field, with the field's unmanaged size as the
            // limit.
            Module1.strcpy_s(fixedPUnits, (uint)bufferSize, pUnitsTemp);
            ptr = pAbbrLength;
            while ( *ptr != 0)
            {
                ++ptr;
            }
            // The abbreviation limit is taken from its own field's unmanaged size, which need not
            // equal the units field's size.
            bufferSize = Marshal.SizeOf(pNative->pUnitAbbr);
            Module1.strcpy_s(pAbbrLength, (uint)bufferSize, pAbbrLengthTemp);
            // The temporary buffers are freed only after both copies, because each copy reads from
            // its buffer; the struct keeps its own copies in its inline fields.
            IntPtr intPtrpUnitsTemp = new IntPtr(pUnitsTemp);
            Marshal.FreeHGlobal(intPtrpUnitsTemp);
            IntPtr intPtrpAbbrLengthTemp = new IntPtr(pAbbrLengthTemp);
            Marshal.FreeHGlobal(intPtrpAbbrLengthTemp);
        }

        #endregion // Property

        #region Config
        internal static unsafe void ToNative(FC2Config mgd, FlyCapture2.FC2Config* pNative)
        {
            // The counts become uint, and the timeout is assigned directly.
            pNative->numBuffers = (uint)mgd.numBuffers;
            pNative->numImageNotifications = (uint)mgd.numImageNotifications;
            pNative->minNumImageNotifications = (uint)mgd.minNumImageNotifications;
            pNative->grabTimeout = mgd.grabTimeout;
            pNative->grabMode = Translate.translate(mgd.grabMode);
            // The flag is written as 1 or 0, and the enum fields go through value casts.
            pNative->highPerformanceRetrieveBuffer = mgd.highPerformanceRetrieveBuffer ? (byte)0x1 : (byte)0x0;
            pNative->isochBusSpeed = Translate.translate(mgd.isochBusSpeed);
            pNative->asyncBusSpeed = Translate.translate(mgd.asyncBusSpeed);
            pNative->bandwidthAllocation = Translate.translate(mgd.bandwidthAllocation);
            pNative->registerTimeoutRetries = (uint)mgd.registerTimeoutRetries;
            pNative->registerTimeout = (uint)mgd.registerTimeout;
        }
        #endregion // Config

        #region Dispose
        /// <summary>
        /// The private constructor keeps callers on the static members.
        /// </summary>
        private Translate()
        {}

        protected void Dispose(bool disposing)
        {
        }

        /// <summary> 
        /// Dispose of this object's resources. 
        /// </summary>
        public void Dispose()
        {
            // Calls the overload with true, then tells the runtime not to run a finalizer for this
            // instance.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    } 
} 
