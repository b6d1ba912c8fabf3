/*
 * Selects a flat frame file for flat-field correction. No paths are saved, so the list starts
 * empty each time, and browsing starts in the capture folder. After each load the frame is
 * released when the CPU feature or the licence is missing, and an offset percentage is read from
 * the file name. GetFlatFrame builds a FlatFrame from the loaded frame on first use and caches it
 * until the next load.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using RenreVia.Base.FileWriters;
using RenreVia.Base.Interfaces;
using RenreVia.Base.Utilities;

namespace RenreVia.Base.PropertyControls
{
    class FlatSelectionControl : FileSelectionControlBase
    {
        private readonly IColourSpace _colourSpace;
        private FlatFrame _flatFrame;
        /// <summary>
        /// Read once from FlatFrame.Available in the constructor.
        /// </summary>
        private readonly bool _available;
        /// <summary>
        /// Offset as a fraction, taken from the last loaded file name; 0 when the name has none.
        /// </summary>
        private float _fractionalOffset;

        public FlatSelectionControl(IPreviewControl previewControl, string cameraName, IResolution resolutionControl, IColourSpace colourSpace) : base(ControlNames.ApplyFlat, previewControl, cameraName, resolutionControl, new List<string>())
        {
            _available = FlatFrame.Available;
            _colourSpace = colourSpace;
            Id = CommonPropertyIDs.ApplyFlat;
        }

        protected override string GetFolderToBrowse()
        {
            return Properties.Settings.Default.CaptureFolder;
        }

        /// <summary>
        /// Left empty, so flat paths are never saved.
        /// </summary>
        protected override void SaveValues(IEnumerable<string> enumerable)
        {
        }

        protected override bool WarnOnLoadFail => true;

        protected override string GetFrameType()
        {
            return "Flat";
        }

        protected override int GetTargetBitDepth()
        {
            // Always -1, whatever the colour space's bit depth.
            return -1;
        }

        protected override int GetTargetColorPlanes()
        {
            return _colourSpace.ColorPlanes;
        }

        private readonly object _flatLock = new object();
        public FlatFrame GetFlatFrame()
        {
            if (!_available)
                return null;
            lock (_flatLock)
            {
                using (var frame = GetFrameReference())
                {
                    // Built under _flatLock from a short-lived frame reference, and returned from
                    // the cache on later calls. Null when the CPU lacks support or no frame is
                    // loaded.
                    return frame == null ? null : (_flatFrame ?? (_flatFrame = new FlatFrame(frame.Frame, _fractionalOffset)));
                }
            }
        }

        protected override void AfterLoadedFrame(string selectedFile)
        {
            // Without CPU support the frame is released and the method returns early, before the
            // cache reset and offset parsing.
            if (!_available)
            {
                ReleaseFrame();
                MessageBoxHub.Instance.Show("Sorry, but your CPU does not support the SSE4 instructions needed to perform real time Flat Frame Correction.",
                    "Feature Not Available",
                    MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                return;
            }
            lock (_flatLock)
            {
                // The cache is cleared so the next GetFlatFrame builds from the new frame.
                _flatFrame = null;
            }
            if (HasFrame() && !LicenseProxy.Instance.CanUseFeature(FeatureInfo.FlatCorrection))
                ReleaseFrame();
            _fractionalOffset = 0;
            // A name like "flat offset=2.5%.fits" matches, and 2.5 is parsed in the invariant
            // culture and stored as 0.025; a name without "offset=N%." keeps 0.
            var regex = new Regex(@".*offset=([0-9\.]+)%\..*");
            var match = regex.Match(selectedFile);
            if (match.Success && float.TryParse(match.Groups[1].Captures[0].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var offset))
                _fractionalOffset = offset / 100;
        }
    }
}
