/*
 * Supplies a file-picker property for dust and vignetting frames, browsed from the capture folder.
 * Its target bit depth and plane count are read from the camera's colour space on each call, so
 * they follow that colour space. Choices are not saved, and load failures raise no warning.
 */
using System.Collections.Generic;
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;
using RenreVia.Properties;

namespace RenreVia.Cameras.Fake
{
    class AntiFlatSelectionControl : FileSelectionControlBase
    {
        private readonly IColourSpace _colourSpace;

        public AntiFlatSelectionControl(IPreviewControl previewControl, string cameraName,
            IResolution resolutionControl, IColourSpace colourSpace,
            string initalNoiseFrame = null) 
            : base(new PropertyName("Add Dust and Vignetting"), previewControl, cameraName, resolutionControl, 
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
            return "Dust and Vignette";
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
