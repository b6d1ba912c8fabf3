/*
 * A fixed catalogue of feature descriptors. Each entry is a get-only static property built once,
 * so every read returns the same instance. Each entry carries a name, an optional description, a
 * BetaVersionId and a TrialRestrictionType. The constructors are private, so new instances come
 * only from the static entries or from ChangeDescription, and comparing built-in entries by
 * reference works.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RenreVia.Base
{
    public class FeatureInfo
    {
        /// <summary>
        /// Every entry uses the NoSaving default except Sequencer and SequencerPlanner, which pass
        /// LimitedTime explicitly.
        /// </summary>
        public enum TrialRestrictionType
        {
            NoSaving,
            LimitedTime
        }

        public static FeatureInfo BandingSuppresson { get; } = new FeatureInfo("Banding Suppression", "Banding Suppression removes or reduces horizontal banding that can be seen in dark areas of some longer exposure images when a stretch is applied", BetaVersionId.Beta3_2);

        public static FeatureInfo DarkSubtraction { get; } = new FeatureInfo("Dark Subtraction", "Dark Subtraction allows you to correct for hot pixels, amp glow and thermal noise from your sensor. It is most important for longer exposures.", BetaVersionId.Beta2_10);
        public static FeatureInfo FlatCorrection { get; } = new FeatureInfo("Flat Frame Correction", "Flat Frame Correction removes dust shadows and corrects vignetting. It can also correct for Newton's rings and other solar imaging artifacts. Useful for all types of imaging.", BetaVersionId.Beta2_10);

        public static FeatureInfo FolderMonitorCamera { get; } = new FeatureInfo("Folder Monitor Camera", "The Folder Monitor Camera uses a series of images from a folder as a virtual camera. This will allow you to live stack images from unsupported cameras if you have an application that will save frames to a folder.", BetaVersionId.Beta3_2);

        /// <summary>
        /// Built with the constructor that takes no description, so FeatureDescription is null for
        /// this entry, and code that shows descriptions must allow for that.
        /// </summary>
        public static FeatureInfo SensorAnalysis { get; } = new FeatureInfo("Sensor Analysis", BetaVersionId.Beta3_1);

        public static FeatureInfo FeatureTracking { get; } = new FeatureInfo("Feature Tracking", "Feature Tracking allows RenreVia to keep image features steady on the screen by guiding using your ASCOM mount or ST4 compatible camera. It is designed for high frame rate capture of Lunar, Solar and Planetary images.", BetaVersionId.Beta3_1);

        public static FeatureInfo FocusScan { get; } = new FeatureInfo("Focus Scan", "A Focus Scan allows you to rapidly and automatically locate the position of best focus.", BetaVersionId.Beta2_10);

        public static FeatureInfo FocusGotoBestPosition { get; } = new FeatureInfo("Go to Best Focus Position", "Goto Best Focus Position will automatically return the focuser to the position where the best focus score was achieved.", BetaVersionId.Beta2_10);

        public static FeatureInfo FocusGotoBestScore { get; } = new FeatureInfo("Go to Best Focus Score", "Goto Best Focus Score will automatically rescan to return the focuser to the best score found so far.", BetaVersionId.Beta2_10);

        public static FeatureInfo SeeingFilteredCapture { get; } = new FeatureInfo("Seeing Filtered Capture", "A seeing filtered capture only captures frames that exceed the quality threshold you have chosen, reducing capture file size and post-processing time.", BetaVersionId.Beta3_1);

        public static FeatureInfo SeeingTriggeredCapture { get; } = new FeatureInfo("Seeing Triggered Capture", "Automatically start capturing when the seeing quality exceeds the threshold you have chosen.", BetaVersionId.Beta3_1);

        /// <summary>
        /// Like SensorAnalysis, this entry has no description, so FeatureDescription is null.
        /// </summary>
        public static FeatureInfo SmartHistogram { get; } = new FeatureInfo("Smart Histogram", BetaVersionId.Beta3_1);

        public static FeatureInfo AutomaticDithering { get; } = new FeatureInfo("Automatic Dithering via External Guiding Application", "Automatically pause stacking and dither via PHD2 (or another guiding application); at a user specified interval to help reduce pattern noise in the final image.", BetaVersionId.Beta3_2);

        public static FeatureInfo UnsharpMaskSharpening { get; } = new FeatureInfo("Unsharp Mask Sharpening", "Unsharp Mask is a simple but useful sharpening algorithm that can improve sharpness in the resulting image. It can also increase noise levels, so choose your sharpening settings carefully!", BetaVersionId.Beta3_2);

        public static FeatureInfo DeconvolutionSharpening { get; } = new FeatureInfo("Weiner Deconvolution Sharpening", "Weiner Deconvolution is a more sophisticated sharpening algorithm that is based on the measured point spread function (shape); of detected stars. Note that it takes more CPU power than the unsharp mask, so a powerful PC is advised for high resolution cameras.", BetaVersionId.Beta3_2);

        public static FeatureInfo BilateralNoiseReduction { get; } = new FeatureInfo("Bilateral Noise Reduction", "Bilateral filtering is a more sophisticated noise reduction algorithm that can reduce noise without blurring images as much. Note that it takes more CPU power than the Gaussian filtering, so a powerful PC is advised for high resolution cameras.", BetaVersionId.Beta3_2);

        public static FeatureInfo AutoWhiteBalance { get; } = new FeatureInfo("Auto White Balance", "Auto White Balance analyzes the image histogram and automatically adjusts the colour balance to get you neutral image.", BetaVersionId.Beta3_1);

        public static FeatureInfo AutoStretch { get; } = new FeatureInfo("Auto Stretch", "Auto Stretch analyzes the image histogram and automatically sets the black, white and mid points to pull out as much image detail as possible.", BetaVersionId.Beta3_1);

        public static FeatureInfo SigmaClippedStacking { get; } = new FeatureInfo("Sigma Clipped Stacking", "Sigma clipped stacking ignores pixel values that are very different from the mean value already held for a pixel. This helps filter out meteor and satellite trails and airliner lights from stacked images.", BetaVersionId.Beta3_1);

        public static FeatureInfo LiveStackWhiteBalance { get; } = new FeatureInfo("Live Stack White Balance", "Allows you to adjust the white balance of the live stacked image as viewed on screen and when saved with processing applied (saved 'as seen');.", BetaVersionId.Beta3_1);
        
        public static FeatureInfo PolarAlignment { get; } = new FeatureInfo("Polar Alignment Guided Adjustment", "Polar Alignment Guided Adjustment provides live updates on screen of the polar alignment error while you adjust the altitude and azimuth of your mount. With Guided Adjustment you can have your mount polar aligned accurately within a few minutes.", BetaVersionId.Beta2_10);

        public static FeatureInfo TwoMonitorView { get; } = new FeatureInfo("Two Monitor View", "Show the camera image on one monitor and the rest of the RenreVia user interface on a second monitor. Great for live broadcasting your imaging sessions", BetaVersionId.Beta3_2);

        public static FeatureInfo PythonScripting { get; } = new FeatureInfo("Python Scripting", "Python Scripting allows you to write Python code to control all the major functions of RenreVia. You can easily automate a complicated series of tasks.", BetaVersionId.Beta2_10);

        /// <summary>
        /// Gets LimitedTime, one of the only two entries that do; if the argument is dropped, it
        /// falls back to NoSaving.
        /// </summary>
        public static FeatureInfo SequencerPlanner { get; } = new FeatureInfo("Deep Sky Sequence Planner", "The Deep Sky Sequencer Planner allows you to quickly design and run automated deep sky imaging sessions.", BetaVersionId.Beta4_0, TrialRestrictionType.LimitedTime);
        public static FeatureInfo Sequencer { get; } = new FeatureInfo("Image Sequencing", "The RenreVia Sequencer allows you to design and execute complex sequences of steps to allow automated imaging.", BetaVersionId.Beta4_0, TrialRestrictionType.LimitedTime);
        /// <summary>
        /// Another entry without a description; its FeatureDescription is null.
        /// </summary>
        public static FeatureInfo MaxMemory { get; } = new FeatureInfo("Max Memory", BetaVersionId.Beta3_1);
        public static FeatureInfo PlanetaryStabilization { get; } = new FeatureInfo("Planet/Disk Stabilization", "Stabilize the image of a planet or lunar/solar disk in the middle of the frame to make focusing easier", BetaVersionId.Beta4_0);
        public static FeatureInfo BackgroundSubtraction { get; } = new FeatureInfo("Background Subtraction", "Automatically detect and remove the background brightness in the image (for example due to light pollution)", BetaVersionId.Beta4_0);
        public static FeatureInfo ClickToRecenter { get; } = new FeatureInfo("Click to recenter", "Frame your image perfectly with no hassle. After plate solving, use the double click to recenter tool and RenreVia will quickly place your chosen target in the center of the frame", BetaVersionId.Beta4_0);
        public static FeatureInfo DragToMove { get; } = new FeatureInfo("Solar/Lunar Framing Assistant", "Reposition your view of a solar/lunar image by first calibrating how mount movement affects the image, then dragging the image to move it.", BetaVersionId.Beta4_0);
        public static FeatureInfo Photometry { get; } = new FeatureInfo("Stellar Photometry Estimation", "See estimates of star peak and total brightness overlaid on the image. If your camera has sensor analysis data then the estimated number of electrons captured from the star will be shown. ", BetaVersionId.Beta4_0);
        public static FeatureInfo Refocus { get; } = new FeatureInfo("Automatic Refocus", "Re-run RenreVia's assisted focusing system to find best focus near the current focuser position. The settings of the most recent successful manual focus scan/autofocus will be used.", BetaVersionId.Beta4_0);

        public string FeatureName { get; }
        public string FeatureDescription { get; }
        public BetaVersionId BetaVersion { get; }
        /// <summary>
        /// This is the only settable property, so assigning it on a shared static entry changes the
        /// restriction for every reader of that entry.
        /// </summary>
        public TrialRestrictionType Restriction { get; set; }

        /// <summary>
        /// Returns a new instance and leaves the static entry unchanged. Restriction is not carried
        /// over and falls back to NoSaving: Sequencer.ChangeDescription(text).Restriction is
        /// NoSaving while Sequencer.Restriction stays LimitedTime. The result is also a different
        /// object, so a reference comparison with its source is false.
        /// </summary>
        public FeatureInfo ChangeDescription(string s)
        {
            return new FeatureInfo(FeatureName, s, BetaVersion);
        }

        private FeatureInfo(string featureName, string featureDescription, BetaVersionId betaVersion, TrialRestrictionType restriction = TrialRestrictionType.NoSaving)
        {
            FeatureName = featureName;
            FeatureDescription = featureDescription;
            BetaVersion = betaVersion;
            Restriction = restriction;
        }

        /// <summary>
        /// Leaves FeatureDescription unset, so it reads as null.
        /// </summary>
        private FeatureInfo(string featureName, BetaVersionId betaVersion, TrialRestrictionType restriction = TrialRestrictionType.NoSaving)
        {
            FeatureName = featureName;
            BetaVersion = betaVersion;
            Restriction = restriction;
        }
    }
}
