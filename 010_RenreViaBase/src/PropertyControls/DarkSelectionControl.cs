/*
 * Keeps the dark-frame selection for a camera: the list of recent dark files is read from and
 * written to application settings as one '|'-separated string. Browsing starts in a folder built
 * from the current camera, colour space, resolution, binning, exposure and gain. A loaded frame is
 * released again when the dark-subtraction feature is not licensed. Loading, size checks and list
 * handling come from FileSelectionControlBase, which calls the overrides here.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using RenreVia.Base.FileWriters;
using RenreVia.Base.Features;
using RenreVia.Base.Utilities;

using RenreVia.Base.Interfaces;
using RenreVia.Properties;

namespace RenreVia.Base.PropertyControls
{
    class DarkSelectionControl : FileSelectionControlBase
    {
        /// <summary>
        /// Current settings of the related controls, read only when the browse folder or the target
        /// frame format is needed; _binInformation and _exposure may be null.
        /// </summary>
        private readonly IColourSpaceControl _colourSpace;
        private readonly IExposurePropertyControl _exposure;
        private readonly IBasePropertyControl _gain;
        private readonly DiscreteValuePropertyControl _binInformation;

        /// <summary>
        /// The saved paths are handed to the base constructor, which keeps only those that still
        /// exist on disk.
        /// </summary>
        public DarkSelectionControl(IPreviewControl previewControl, string cameraName, IColourSpaceControl colourSpace, IResolution resolutionControl, IExposurePropertyControl exposure, IBasePropertyControl gain, DiscreteValuePropertyControl binInformation) : base(ControlNames.SubtractDark, previewControl, cameraName, resolutionControl, SavedValues())
        {
            _binInformation = binInformation;
            _colourSpace = colourSpace;
            _exposure = exposure;
            _gain = gain;
            Id = CommonPropertyIDs.SubtractDark;
        }

        /// <summary>
        /// Passed to the browse dialog as its third argument, so for darks the computed folder from
        /// GetFolderToBrowse is used rather than a saved location.
        /// </summary>
        protected override bool ShouldPreferSavedLocation()
        {
            return false;
        }

        private static IEnumerable<string> SavedValues()
        {
            // A null setting becomes an empty sequence, and empty pieces are dropped, so "a|b||c"
            // gives a, b, c.
            return (Settings.Default.DarkFiles ?? "").Split('|').Where(x => !string.IsNullOrEmpty(x));
        }

        protected override void SaveValues(IEnumerable<string> enumerable)
        {
            // Written in the same '|' format that SavedValues splits, then saved straight away.
            Settings.Default.DarkFiles = string.Join("|", enumerable);
            Settings.Default.Save();
        }

        /// <summary>
        /// Turns the gain into text by its runtime type: a double uses the invariant culture, so
        /// 1.5 stays "1.5" in every locale. A gain of any other type, or no gain, gives null.
        /// </summary>
        private string GetGain()
        {
            switch(_gain)
            {
                case IIntPropertyControl intGain:
                    return intGain.Value.ToString();
                case IDoublePropertyControl doubleGain:
                    return doubleGain.Value.ToString(CultureInfo.InvariantCulture);
                case IDiscreteValuePropertyControl discreteGain:
                    return discreteGain.Value;
            }

            return null;
        }

        protected override string GetFolderToBrowse()
        {
            var gainText = GetGain();
            return DarkFileNameProvider.GetDarkBrowseFolder(Settings.Default.CaptureFolder, _cameraName, _colourSpace.Value,
                _resolutionControl.Value,
                _binInformation?.Value,
                _exposure?.ExposureMs, gainText);
        }

        protected override string GetFrameType()
        {
            return "Dark";
        }

        protected override int GetTargetBitDepth()
        {
            // 8-bit or smaller colour spaces get -1, deeper ones get 16, so a 12-bit colour space
            // loads darks at 16 bits.
            return _colourSpace.BitDepth <= 8 ? -1 : 16;
        }

        protected override int GetTargetColorPlanes()
        {
            return _colourSpace.ColorPlanes;
        }

        protected override void AfterLoadedFrame(string selectedFile)
        {
            base.AfterLoadedFrame(selectedFile);
            // The base hook runs first, then the frame is dropped without a licence; the selected
            // value and the list stay as they are.
            if (HasFrame() && !LicenseProxy.Instance.CanUseFeature(FeatureInfo.DarkSubtraction))
                ReleaseFrame();
        }
    }
}
