/*
 * Builds a fixed catalogue of shared PropertyName instances. Each instance comes from
 * PropertyName.Create, called with a display text and a CommonPropertyIDs category, and is stored
 * in a public static readonly field so callers reuse one instance per property. The initializers
 * run once, in textual order, before any field of the class is first read. After that no field can
 * be reassigned. Most entries get the catalogue-wide CommonPropertyIDs.Other tag, some get a
 * specific category, and a few pairs share one category with different texts. The text each
 * instance carries often differs from its field name, so matching by text must use the quoted
 * string.
 */
using System;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Base
{
    /// <summary>
    /// Declares only static fields and no instance members, so callers read entries through the
    /// type name, as in ControlNames.Gain, and an instance of the class would hold no state of its
    /// own.
    /// </summary>
    public class ControlNames
    {
        /// <summary>
        /// Hue is tagged Other, while the next four entries (Saturation, Contrast, Brightness and
        /// Gamma) each get their own category. Selecting by category therefore finds those four but
        /// not Hue.
        /// </summary>
        public static readonly PropertyName Hue = PropertyName.Create("Hue", CommonPropertyIDs.Other);
        public static readonly PropertyName Saturation = PropertyName.Create("Saturation", CommonPropertyIDs.Saturation);
        public static readonly PropertyName Contrast = PropertyName.Create("Contrast", CommonPropertyIDs.Contrast);
        public static readonly PropertyName Brightness = PropertyName.Create("Brightness", CommonPropertyIDs.Brightness);
        public static readonly PropertyName Gamma = PropertyName.Create("Gamma", CommonPropertyIDs.Gamma);
        public static readonly PropertyName Negative = PropertyName.Create("Negative", CommonPropertyIDs.Other);
        public static readonly PropertyName ColourTint = PropertyName.Create("Colour Tint", CommonPropertyIDs.Other);
        public static readonly PropertyName ColourTemp = PropertyName.Create("Colour Temp", CommonPropertyIDs.Other);
        /// <summary>
        /// The field name and the text differ: this instance carries "Digital Processing", and that
        /// is the string any text comparison must use.
        /// </summary>
        public static readonly PropertyName ExtraControls = PropertyName.Create("Digital Processing", CommonPropertyIDs.Other);
        public static readonly PropertyName USBSpeed = PropertyName.Create("USB Speed", CommonPropertyIDs.Other);
        public static readonly PropertyName AutoExpTarget = PropertyName.Create("Auto Exp Target", CommonPropertyIDs.Other);
        /// <summary>
        /// RGB, MONO and RAW are three separate instances that all share the Other category, so
        /// only their texts tell them apart.
        /// </summary>
        public static readonly PropertyName RGB = PropertyName.Create("RGB", CommonPropertyIDs.Other);
        public static readonly PropertyName MONO = PropertyName.Create("MONO", CommonPropertyIDs.Other);
        public static readonly PropertyName RAW = PropertyName.Create("RAW", CommonPropertyIDs.Other);
        /// <summary>
        /// Pan and Tilt each carry a dedicated category, unlike most of the surrounding entries.
        /// </summary>
        public static readonly PropertyName Pan = PropertyName.Create("Pan", CommonPropertyIDs.Pan);
        public static readonly PropertyName Tilt = PropertyName.Create("Tilt", CommonPropertyIDs.Tilt);
        public static readonly PropertyName Exposure = PropertyName.Create("Exposure", CommonPropertyIDs.Exposure);
        public static readonly PropertyName Fan = PropertyName.Create("Fan", CommonPropertyIDs.Other);
        public static readonly PropertyName Flip = PropertyName.Create("Flip", CommonPropertyIDs.Other);
        /// <summary>
        /// None, Horiz, Vert and Both follow Flip in the listing and, like it, are all tagged
        /// Other. Only their order puts them next to Flip.
        /// </summary>
        public static readonly PropertyName None = PropertyName.Create("None", CommonPropertyIDs.Other);
        public static readonly PropertyName Horiz = PropertyName.Create("Horiz", CommonPropertyIDs.Other);
        public static readonly PropertyName Vert = PropertyName.Create("Vert", CommonPropertyIDs.Other);
        public static readonly PropertyName Both = PropertyName.Create("Both", CommonPropertyIDs.Other);
        /// <summary>
        /// AnalogueGain and the later Gain entry both carry CommonPropertyIDs.Gain with different
        /// texts, so a lookup by category alone could match either one.
        /// </summary>
        public static readonly PropertyName AnalogueGain = PropertyName.Create("Analogue Gain", CommonPropertyIDs.Gain);
        public static readonly PropertyName CaptureArea = PropertyName.Create("Capture Area", CommonPropertyIDs.Other);
        /// <summary>
        /// Binning has its own category, while the later HardwareBinning and MonoBinning entries
        /// are tagged Other, so only this one is found by the Binning category.
        /// </summary>
        public static readonly PropertyName Binning = PropertyName.Create("Binning", CommonPropertyIDs.Binning);
        /// <summary>
        /// The trailing ellipsis is part of the text, so an exact text match needs "Show..." with
        /// all three dots.
        /// </summary>
        public static readonly PropertyName Show = PropertyName.Create("Show...", CommonPropertyIDs.Other);
        public static readonly PropertyName Gain = PropertyName.Create("Gain", CommonPropertyIDs.Gain);
        /// <summary>
        /// The text here is "Amp Noise Reduction", which shares no wording with the field name.
        /// </summary>
        public static readonly PropertyName Ampv = PropertyName.Create("Amp Noise Reduction", CommonPropertyIDs.Other);
        public static readonly PropertyName Resolution = PropertyName.Create("Resolution", CommonPropertyIDs.Other);
        public static readonly PropertyName Cooler = PropertyName.Create("Cooler", CommonPropertyIDs.Other);
        /// <summary>
        /// TargetTemperature has its own category, while the next two entries, HeatSinkTemperature
        /// and CoolerPower, are tagged Other.
        /// </summary>
        public static readonly PropertyName TargetTemperature = PropertyName.Create("Target Temperature", CommonPropertyIDs.TargetTemperature);
        public static readonly PropertyName HeatSinkTemperature = PropertyName.Create("Heat Sink Temperature", CommonPropertyIDs.Other);
        public static readonly PropertyName CoolerPower = PropertyName.Create("Cooler Power", CommonPropertyIDs.Other);
        public static readonly PropertyName ColourSpace = PropertyName.Create("Colour Space", CommonPropertyIDs.Other);
        public static readonly PropertyName DigitalGain = PropertyName.Create("Digital Gain", CommonPropertyIDs.Other);
        /// <summary>
        /// BlackLevel and the later Offset entry share CommonPropertyIDs.BlackLevel, so "Black
        /// Level" and "Offset" fall into one category and only their texts separate them.
        /// </summary>
        public static readonly PropertyName BlackLevel = PropertyName.Create("Black Level", CommonPropertyIDs.BlackLevel);
        public static readonly PropertyName BitDepth = PropertyName.Create("Bit Depth", CommonPropertyIDs.Other);
        public static readonly PropertyName FilterWheelPosition = PropertyName.Create("Filter Wheel Position", CommonPropertyIDs.Other);
        public static readonly PropertyName Speed = PropertyName.Create("Speed", CommonPropertyIDs.Other);
        public static readonly PropertyName Overclock = PropertyName.Create("Overclock", CommonPropertyIDs.Other);
        /// <summary>
        /// Offset reuses the BlackLevel category rather than a category of its own.
        /// </summary>
        public static readonly PropertyName Offset = PropertyName.Create("Offset", CommonPropertyIDs.BlackLevel);
        public static readonly PropertyName USBTraffic = PropertyName.Create("USB Traffic", CommonPropertyIDs.Other);
        /// <summary>
        /// The trailing period in "Row Noise Red." is part of the text and must be included in any
        /// exact match.
        /// </summary>
        public static readonly PropertyName RowNoiseRed = PropertyName.Create("Row Noise Red.", CommonPropertyIDs.Other);
        /// <summary>
        /// Temperature's category is distinct from TargetTemperature's, even though both deal with
        /// temperature.
        /// </summary>
        public static readonly PropertyName Temperature = PropertyName.Create("Temperature", CommonPropertyIDs.Temperature);
        /// <summary>
        /// The three white balance entries are listed in the order blue, red, green. Each gets its
        /// own category, so order here does not decide which category an entry has.
        /// </summary>
        public static readonly PropertyName WBBlue = PropertyName.Create("White Bal (B)", CommonPropertyIDs.WhiteBalanceBlue);
        public static readonly PropertyName WBRed = PropertyName.Create("White Bal (R)", CommonPropertyIDs.WhiteBalanceRed);
        public static readonly PropertyName WBGreen = PropertyName.Create("White Bal (G)", CommonPropertyIDs.WhiteBalanceGreen);
        public static readonly PropertyName TurboUSB = PropertyName.Create("Turbo USB", CommonPropertyIDs.Other);
        public static readonly PropertyName HighSpeedMode = PropertyName.Create("High Speed Mode", CommonPropertyIDs.Other);
        public static readonly PropertyName HardwareBinning = PropertyName.Create("Hardware Binning", CommonPropertyIDs.Other);
        /// <summary>
        /// The field names say Level, but the texts and categories say Point: "Display Black Point"
        /// maps to DisplayBlackPoint, and likewise for the white and midtone entries.
        /// </summary>
        public static readonly PropertyName DisplayBlackLevel = PropertyName.Create("Display Black Point", CommonPropertyIDs.DisplayBlackPoint);
        public static readonly PropertyName DisplayWhiteLevel = PropertyName.Create("Display White Point", CommonPropertyIDs.DisplayWhitePoint);
        public static readonly PropertyName DisplayMidLevel = PropertyName.Create("Display MidTone Point", CommonPropertyIDs.DisplayMidPoint);
        public static readonly PropertyName PinOptions = PropertyName.Create("Pin Options", CommonPropertyIDs.Other);
        public static readonly PropertyName FilterOptions = PropertyName.Create("Filter Options", CommonPropertyIDs.Other);
        public static readonly PropertyName DebayerPreview = PropertyName.Create("Debayer Preview", CommonPropertyIDs.Other);
        public static readonly PropertyName DiscardSpitFrames = PropertyName.Create("Discard Split Frames", CommonPropertyIDs.Other);
        public static readonly PropertyName HorizontalBlank = PropertyName.Create("Horizontal Blank", CommonPropertyIDs.Other);
        public static readonly PropertyName VerticalBlank = PropertyName.Create("Vertical Blank", CommonPropertyIDs.Other);
        /// <summary>
        /// The unit "(MHz)" is part of the text itself, not a separate field.
        /// </summary>
        public static readonly PropertyName PixelClock = PropertyName.Create("Pixel Clock (MHz)", CommonPropertyIDs.Other);
        public static readonly PropertyName Zoom = PropertyName.Create("Zoom", CommonPropertyIDs.Other);
        public static readonly PropertyName AutoWhiteBalance = PropertyName.Create("Auto White Balance", CommonPropertyIDs.Other);
        public static readonly PropertyName ActualFrameRate = PropertyName.Create("Actual Frame Rate", CommonPropertyIDs.Other);
        /// <summary>
        /// The text is the upper-case "FPS", while the field is spelled Fps.
        /// </summary>
        public static readonly PropertyName Fps = PropertyName.Create("FPS", CommonPropertyIDs.Other);
        public static readonly PropertyName Options = PropertyName.Create("Options", CommonPropertyIDs.Other);
        public static readonly PropertyName FrameRateLimit = PropertyName.Create("Frame Rate Limit", CommonPropertyIDs.Other);
        public static readonly PropertyName TimestampFrames = PropertyName.Create("Timestamp Frames", CommonPropertyIDs.Other);
        public static readonly PropertyName OutputFormat = PropertyName.Create("Output Format", CommonPropertyIDs.Other);
        public static readonly PropertyName FrameDivisor = PropertyName.Create("Frame Divisor", CommonPropertyIDs.Other);
        public static readonly PropertyName SubtractDark = PropertyName.Create("Subtract Dark", CommonPropertyIDs.Other);
        /// <summary>
        /// This text is the only one in the catalogue that starts with a lower-case letter, so a
        /// case-sensitive comparison needs "dummy" exactly.
        /// </summary>
        public static readonly PropertyName Dummy = PropertyName.Create("dummy", CommonPropertyIDs.Other);
        /// <summary>
        /// The generic WhiteBalance entry is tagged Other, unlike the three per-channel white
        /// balance entries, which have specific categories.
        /// </summary>
        public static readonly PropertyName WhiteBalance = PropertyName.Create("White Balance", CommonPropertyIDs.Other);
        public static readonly PropertyName Sharpness = PropertyName.Create("Sharpness", CommonPropertyIDs.Sharpness);
        public static readonly PropertyName ColourEnable = PropertyName.Create("Colour Enable", CommonPropertyIDs.Other);
        public static readonly PropertyName BacklightCompensation = PropertyName.Create("Backlight Compensation", CommonPropertyIDs.Other);
        /// <summary>
        /// The text reads "ST4 Guide Port", not the field name.
        /// </summary>
        public static readonly PropertyName ST4Guiding = PropertyName.Create("ST4 Guide Port", CommonPropertyIDs.Other);
        public static readonly PropertyName Broadcast = PropertyName.Create("Enable Live Broadcast", CommonPropertyIDs.Other);
        public static readonly PropertyName VideoCaptureFilter = PropertyName.Create("Video Capture Filter", CommonPropertyIDs.Other);
        public static readonly PropertyName VideoCapturePin = PropertyName.Create("Video Capture Pin", CommonPropertyIDs.Other);
        /// <summary>
        /// The short field name DDR stands for the longer text "Use DDR Buffer".
        /// </summary>
        public static readonly PropertyName DDR = PropertyName.Create("Use DDR Buffer", CommonPropertyIDs.Other);
        public static readonly PropertyName ApplyFlat = PropertyName.Create("Apply Flat", CommonPropertyIDs.Other);
        /// <summary>
        /// The text "Optimize Sensor For" shares no wording with the field name.
        /// </summary>
        public static readonly PropertyName OptimizeLightLevel = PropertyName.Create("Optimize Sensor For", CommonPropertyIDs.Other);
        public static readonly PropertyName InterlaceHandling = PropertyName.Create("Interlace Handling", CommonPropertyIDs.Other);
        public static readonly PropertyName GPSFrameControl = PropertyName.Create("GPS Frame Control", CommonPropertyIDs.Other);
        public static readonly PropertyName SourceFolder = PropertyName.Create("Source Folder", CommonPropertyIDs.Other);
        /// <summary>
        /// LineSuppression and LineSuppressionThreshold carry the texts "Banding Suppression" and
        /// "Banding Threshold", so searching by the field names' wording will not find them.
        /// </summary>
        public static readonly PropertyName LineSuppression = PropertyName.Create("Banding Suppression", CommonPropertyIDs.Other);
        public static readonly PropertyName LineSuppressionThreshold = PropertyName.Create("Banding Threshold", CommonPropertyIDs.Other);
        public static readonly PropertyName ReadMode = PropertyName.Create("Read Mode", CommonPropertyIDs.Other);
        public static readonly PropertyName ConversionGain = PropertyName.Create("Conversion Gain", CommonPropertyIDs.Other);
        public static readonly PropertyName PreviewMode = PropertyName.Create("Preview Mode", CommonPropertyIDs.Other);
        public static readonly PropertyName WindowHeater = PropertyName.Create("Window Heater Power", CommonPropertyIDs.Other);
        public static readonly PropertyName CaptureDarks = PropertyName.Create("Capture Dark Frames", CommonPropertyIDs.Other);
        public static readonly PropertyName Notes = PropertyName.Create("Notes", CommonPropertyIDs.Other);
        /// <summary>
        /// BlueGain, RedGain and GreenGain each have their own category. These are separate from
        /// the white balance categories and from the Gain category shared by Gain and AnalogueGain.
        /// </summary>
        public static readonly PropertyName BlueGain = PropertyName.Create("Blue Gain", CommonPropertyIDs.BlueGain);
        public static readonly PropertyName RedGain = PropertyName.Create("Red Gain", CommonPropertyIDs.RedGain);
        public static readonly PropertyName GreenGain = PropertyName.Create("Green Gain", CommonPropertyIDs.GreenGain);
        /// <summary>
        /// The slash is part of the text, as with "Play/Pause" further down.
        /// </summary>
        public static readonly PropertyName PlanetaryStabilization = PropertyName.Create("Planet/Disk Stabilization", CommonPropertyIDs.Other);
        public static readonly PropertyName ByteSwap = PropertyName.Create("Byte Swap 16 Bit Data", CommonPropertyIDs.Other);
        public static readonly PropertyName GPS = PropertyName.Create("GPS", CommonPropertyIDs.Other);
        public static readonly PropertyName CalibrationPulseWidth = PropertyName.Create("Calibration Pulse Width", CommonPropertyIDs.Other);
        public static readonly PropertyName CalibEndPos = PropertyName.Create("Calibration End Pos Adjust", CommonPropertyIDs.Other);
        public static readonly PropertyName CalibStartPos = PropertyName.Create("Calibration Start Pos Adjust", CommonPropertyIDs.Other);
        public static readonly PropertyName GPSFreqStabilization = PropertyName.Create("GPS Freq Stabilization", CommonPropertyIDs.Other);
        public static readonly PropertyName ForceStillMode = PropertyName.Create("Force Still Mode", CommonPropertyIDs.Other);
        public static readonly PropertyName GPSCalibLED = PropertyName.Create("GPS Calibration LED", CommonPropertyIDs.Other);
        public static readonly PropertyName TelescopeMount = PropertyName.Create("Telescope Mount", CommonPropertyIDs.Other);
        public static readonly PropertyName PlayPause = PropertyName.Create("Play/Pause", CommonPropertyIDs.Other);
        public static readonly PropertyName AutoGainWithExposure = PropertyName.Create("Auto Gain with Auto Exposure", CommonPropertyIDs.Other);
        /// <summary>
        /// The four Random entries are separate instances, all tagged Other.
        /// </summary>
        public static readonly PropertyName RandomRotation = PropertyName.Create("Random Rotation", CommonPropertyIDs.Other);
        public static readonly PropertyName RandomOffset = PropertyName.Create("Random Offset", CommonPropertyIDs.Other);
        public static readonly PropertyName RandomSeeing = PropertyName.Create("Random Seeing", CommonPropertyIDs.Other);
        public static readonly PropertyName RandomNoise = PropertyName.Create("Random Noise", CommonPropertyIDs.Other);
        public static readonly PropertyName Image = PropertyName.Create("Image", CommonPropertyIDs.Other);
        public static readonly PropertyName ST4Rate = PropertyName.Create("ST4 Rate", CommonPropertyIDs.Other);
        public static readonly PropertyName ST4Rotation = PropertyName.Create("ST4 Rotation", CommonPropertyIDs.Other);
        public static readonly PropertyName FocusOffset = PropertyName.Create("Focus Offset", CommonPropertyIDs.Other);
        public static readonly PropertyName AddDarkNoise = PropertyName.Create("Add Dark Noise", CommonPropertyIDs.Other);
        public static readonly PropertyName AddDust = PropertyName.Create("Add Dust and Vignetting", CommonPropertyIDs.Other);
        /// <summary>
        /// BackgroundSubtraction is one of the few entries near the end of the catalogue with a
        /// dedicated category.
        /// </summary>
        public static readonly PropertyName BackgroundSubtraction = PropertyName.Create("Background Subtraction", CommonPropertyIDs.BackgroundSubtraction);
        public static readonly PropertyName AutoExposureLimit = PropertyName.Create("Auto Exposure Limit", CommonPropertyIDs.Other);
        public static readonly PropertyName AutoGainLimit = PropertyName.Create("Auto Gain Limit", CommonPropertyIDs.Other);
        /// <summary>
        /// MonoBinning is tagged Other, so it is not found by the Binning category that the Binning
        /// entry carries.
        /// </summary>
        public static readonly PropertyName MonoBinning = PropertyName.Create("Mono Binning", CommonPropertyIDs.Other);
    }
}
