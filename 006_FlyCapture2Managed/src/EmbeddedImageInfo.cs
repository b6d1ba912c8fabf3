/*
 * Defines three plain data holders for camera image settings. EmbeddedImageInfo groups ten
 * EmbeddedImageInfoProperty values, one per kind of embedded image data. ImageMetadata holds ten
 * uint values whose names match those kinds, and LutData describes a lookup table: whether it is
 * supported and enabled, how many banks and channels it has, its bit depths and its entry count.
 * No property checks or converts anything; each one reads or writes its private backing field
 * directly. Only EmbeddedImageInfo's constructor builds anything, so the other two classes start
 * with every number zero and both LutData flags false.
 */
namespace FlyCapture2Managed
{
    /// <summary>
    /// Information for each of the embedded image data types.
    /// </summary>
    public class EmbeddedImageInfo
    {
        /// <summary>
        /// Backing field for timestamp. The constructor fills it, like the other nine fields, with
        /// a newly constructed EmbeddedImageInfoProperty, so a new instance returns a built value
        /// here rather than the type's default.
        /// </summary>
        private EmbeddedImageInfoProperty timestampValue;
        /// <summary>
        /// Getter and setter only read and write timestampValue, with no validation and no side
        /// effect, so assigning this property is all it takes to change the stored value.
        /// </summary>
        public EmbeddedImageInfoProperty timestamp
        {
            get
            {
                return this.timestampValue;
            }
            set
            {
                this.timestampValue = value;
            }
        }

        private EmbeddedImageInfoProperty gainValue;
        public EmbeddedImageInfoProperty gain
        {
            get
            {
                return this.gainValue;
            }
            set
            {
                this.gainValue = value;
            }
        }

        private EmbeddedImageInfoProperty shutterValue;
        public EmbeddedImageInfoProperty shutter
        {
            get
            {
                return this.shutterValue;
            }
            set
            {
                this.shutterValue = value;
            }
        }

        private EmbeddedImageInfoProperty brightnessValue;
        public EmbeddedImageInfoProperty brightness
        {
            get
            {
                return this.brightnessValue;
            }
            set
            {
                this.brightnessValue = value;
            }
        }

        private EmbeddedImageInfoProperty exposureValue;
        public EmbeddedImageInfoProperty exposure
        {
            get
            {
                return this.exposureValue;
            }
            set
            {
                this.exposureValue = value;
            }
        }

        private EmbeddedImageInfoProperty whiteBalanceValue;
        public EmbeddedImageInfoProperty whiteBalance
        {
            get
            {
                return this.whiteBalanceValue;
            }
            set
            {
                this.whiteBalanceValue = value;
            }
        }

        private EmbeddedImageInfoProperty frameCounterValue;
        public EmbeddedImageInfoProperty frameCounter
        {
            get
            {
                return this.frameCounterValue;
            }
            set
            {
                this.frameCounterValue = value;
            }
        }

        private EmbeddedImageInfoProperty strobePatternValue;
        public EmbeddedImageInfoProperty strobePattern
        {
            get
            {
                return this.strobePatternValue;
            }
            set
            {
                this.strobePatternValue = value;
            }
        }

        /// <summary>
        /// The field name is the property name with only its first letter lowered, which is why it
        /// reads gPIOPinStateValue; rOIPositionValue below follows the same pattern.
        /// </summary>
        private EmbeddedImageInfoProperty gPIOPinStateValue;
        public EmbeddedImageInfoProperty GPIOPinState
        {
            get
            {
                return this.gPIOPinStateValue;
            }
            set
            {
                this.gPIOPinStateValue = value;
            }
        }

        private EmbeddedImageInfoProperty rOIPositionValue;
        public EmbeddedImageInfoProperty ROIPosition
        {
            get
            {
                return this.rOIPositionValue;
            }
            set
            {
                this.rOIPositionValue = value;
            }
        }

        /// <summary>
        /// A new EmbeddedImageInfo instance.
        /// \return A new EmbeddedImageInfo instance.
        /// </summary>
        public EmbeddedImageInfo()
        {
            // Each of the ten fields gets its own instance, so no two properties share one object
            // and a change made under one property does not show up under another.
            timestampValue = new EmbeddedImageInfoProperty();
            gainValue = new EmbeddedImageInfoProperty();
            shutterValue = new EmbeddedImageInfoProperty();
            brightnessValue = new EmbeddedImageInfoProperty();
            exposureValue = new EmbeddedImageInfoProperty();
            whiteBalanceValue = new EmbeddedImageInfoProperty();
            frameCounterValue = new EmbeddedImageInfoProperty();
            strobePatternValue = new EmbeddedImageInfoProperty();
            gPIOPinStateValue = new EmbeddedImageInfoProperty();
            rOIPositionValue = new EmbeddedImageInfoProperty();
        }
    }

    /// <summary>
    /// Values of the embedded image data.
    /// </summary>
    public class ImageMetadata
    {
        /// <summary>
        /// Stores the embedded timestamp as an unsigned 32-bit value exactly as assigned, with no
        /// scaling or decoding. The constructor assigns nothing, so a new instance reports 0.
        /// </summary>
        private uint embeddedTimeStampValue;
        public uint embeddedTimeStamp
        {
            get
            {
                return this.embeddedTimeStampValue;
            }
            set
            {
                this.embeddedTimeStampValue = value;
            }
        }

        /// <summary>
        /// The ten uint fields line up by name with the ten EmbeddedImageInfo properties, for
        /// example embeddedGain with gain, but the class itself does not link the two classes in
        /// any way.
        /// </summary>
        private uint embeddedGainValue;
        public uint embeddedGain
        {
            get
            {
                return this.embeddedGainValue;
            }
            set
            {
                this.embeddedGainValue = value;
            }
        }

        private uint embeddedShutterValue;
        public uint embeddedShutter
        {
            get
            {
                return this.embeddedShutterValue;
            }
            set
            {
                this.embeddedShutterValue = value;
            }
        }

        private uint embeddedBrightnessValue;
        public uint embeddedBrightness
        {
            get
            {
                return this.embeddedBrightnessValue;
            }
            set
            {
                this.embeddedBrightnessValue = value;
            }
        }

        private uint embeddedExposureValue;
        public uint embeddedExposure
        {
            get
            {
                return this.embeddedExposureValue;
            }
            set
            {
                this.embeddedExposureValue = value;
            }
        }

        private uint embeddedWhiteBalanceValue;
        public uint embeddedWhiteBalance
        {
            get
            {
                return this.embeddedWhiteBalanceValue;
            }
            set
            {
                this.embeddedWhiteBalanceValue = value;
            }
        }

        /// <summary>
        /// As a uint this holds 0 through 4294967295; the class does no wrapping or range check of
        /// its own.
        /// </summary>
        private uint embeddedFrameCounterValue;
        public uint embeddedFrameCounter
        {
            get
            {
                return this.embeddedFrameCounterValue;
            }
            set
            {
                this.embeddedFrameCounterValue = value;
            }
        }

        private uint embeddedStrobePatternValue;
        public uint embeddedStrobePattern
        {
            get
            {
                return this.embeddedStrobePatternValue;
            }
            set
            {
                this.embeddedStrobePatternValue = value;
            }
        }

        private uint embeddedGPIOPinStateValue;
        public uint embeddedGPIOPinState
        {
            get
            {
                return this.embeddedGPIOPinStateValue;
            }
            set
            {
                this.embeddedGPIOPinStateValue = value;
            }
        }

        /// <summary>
        /// embeddedROIPosition is a single uint; the class does not split it into separate
        /// coordinates.
        /// </summary>
        private uint embeddedROIPositionValue;
        public uint embeddedROIPosition
        {
            get
            {
                return this.embeddedROIPositionValue;
            }
            set
            {
                this.embeddedROIPositionValue = value;
            }
        }

        /// <summary>
        /// A new ImageMetadata instance.
        /// \return A new ImageMetadata instance.
        /// </summary>
        public ImageMetadata()
        {
        }  
    }

    /// <summary>
    /// Look up table data structure.
    /// </summary>
    public class LutData
    {
        /// <summary>
        /// No link is kept between supported and enabled, so every combination of the two flags can
        /// be stored, including enabled true with supported false.
        /// </summary>
        private bool supportedValue;
        public bool supported
        {
            // MarshalAs U1 makes this bool cross an interop boundary as a single byte instead of
            // the default four-byte Win32 BOOL. It has no effect on calls made from managed code.
            [return:System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get
            {
                return this.supportedValue;
            }
            // Applies the same one-byte marshalling to the value passed into the setter, so the
            // flag has one size in both directions.
            [param:System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            set
            {
                this.supportedValue = value;
            }
        }

        private bool enabledValue;
        public bool enabled
        {
            [return:System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get
            {
                return this.enabledValue;
            }
            [param:System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            set
            {
                this.enabledValue = value;
            }
        }

        /// <summary>
        /// numBanks, numChannels, inputBitDepth, outputBitDepth and numEntries are separate
        /// unchecked counts. For example, numEntries is not derived from inputBitDepth, so setting
        /// one never changes another.
        /// </summary>
        private uint numBanksValue;
        public uint numBanks
        {
            get
            {
                return this.numBanksValue;
            }
            set
            {
                this.numBanksValue = value;
            }
        }

        private uint numChannelsValue;
        public uint numChannels
        {
            get
            {
                return this.numChannelsValue;
            }
            set
            {
                this.numChannelsValue = value;
            }
        }

        private uint inputBitDepthValue;
        public uint inputBitDepth
        {
            get
            {
                return this.inputBitDepthValue;
            }
            set
            {
                this.inputBitDepthValue = value;
            }
        }

        private uint outputBitDepthValue;
        public uint outputBitDepth
        {
            get
            {
                return this.outputBitDepthValue;
            }
            set
            {
                this.outputBitDepthValue = value;
            }
        }

        private uint numEntriesValue;
        public uint numEntries
        {
            get
            {
                return this.numEntriesValue;
            }
            set
            {
                this.numEntriesValue = value;
            }
        }

        /// <summary>
        /// A new LutData instance.
        /// \return A new LutData instance.
        /// </summary>
        public LutData()
        {
        }
    }
}
