/*
 * Provides a file-selection property, under a name given by the caller, for picking image frames
 * from the capture folder; it starts with no entries. Whether loaded frames must match the
 * resolution is fixed at construction. Choices are not saved, and load failures raise no warning.
 */
using System.Collections.Generic;
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;
using RenreVia.Properties;

namespace RenreVia.Cameras.Fake
{
    internal class FileDropDownDiscreteValuePropertyControl : FileSelectionControlBase
    {
        private readonly ColourSpacePropertyControl _colourPropertyControl;

        protected override bool EnforceSizeMatch { get; }

        public FileDropDownDiscreteValuePropertyControl(PropertyName name,
            IPreviewControl previewControl, string cameraName, IResolution resolutionControl,
            ColourSpacePropertyControl colourPropertyControl, bool enforceResolutionMatch) 
            : base(name, previewControl, cameraName, resolutionControl, new List<string>())

        {
            _colourPropertyControl = colourPropertyControl;
            EnforceSizeMatch = enforceResolutionMatch;
        }

        protected override string GetFolderToBrowse()
        {
            return Settings.Default.CaptureFolder;
        }

        protected override void SaveValues(IEnumerable<string> enumerable)
        {
            // Nothing to do
        }

        protected override bool WarnOnLoadFail => false;

        protected override string GetFrameType()
        {
            return "Image";
        }
        protected override int GetTargetBitDepth()
        {
            // The colour control is read on each call, so the target bit depth and plane count
            // follow the currently selected colour space.
            return _colourPropertyControl.BitDepth;
        }

        protected override int GetTargetColorPlanes()
        {
            return _colourPropertyControl.ColorPlanes;
        }
    }
}
