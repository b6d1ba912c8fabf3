/*
 * Supplies a file-picker property for dark-noise frames, browsed from the capture folder. The bit
 * depth and plane count are taken from the camera's colour space on each call. Choices are not
 * saved, and load failures raise no warning.
 */
using System.Collections.Generic;
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;
using RenreVia.Properties;

namespace RenreVia.Cameras.Fake
{
    class NoiseSelectionControl : FileSelectionControlBase
    {
        private readonly IColourSpace _colourSpace;

        public NoiseSelectionControl(IPreviewControl previewControl, string cameraName,
            IResolution resolutionControl, IColourSpace colourSpace,
            string initalNoiseFrame) 
            : base(new PropertyName("Add Dark Noise"),previewControl, cameraName, resolutionControl, 
                  new List<string> { initalNoiseFrame})
        {
            _colourSpace = colourSpace;
        }

        protected override string GetFolderToBrowse()
        {
            return Settings.Default.CaptureFolder;
        }

        protected override bool WarnOnLoadFail => false;

        protected override void SaveValues(IEnumerable<string> enumerable)
        {
        }


        protected override string GetFrameType()
        {
            return "Dark Noise";
        }

        protected override int GetTargetBitDepth()
        {
            return _colourSpace.BitDepth;
        }

        protected override int GetTargetColorPlanes()
        {
            return _colourSpace.ColorPlanes;
        }
    }
}
