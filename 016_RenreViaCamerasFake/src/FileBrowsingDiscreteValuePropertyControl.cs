/*
 * Keeps one captured frame, loaded from a file, behind a discrete-value property control. The
 * constructor loads the frame at initialDark, and ShowProperties lets the user browse for another
 * file, starting from the current path. LoadFrame swaps in a new frame only when it loads, and
 * only then releases the old one. On failure it keeps the previous frame and path and shows a
 * message box.
 */
using System.Windows;
using RenreVia.Base;
using RenreVia.Base.FileWriters;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Cameras.Fake
{
    internal class FileBrowsingDiscreteValuePropertyControl : DiscreteValuePropertyControl
    {
        readonly IColourSpace _colourSpace;
        string _filePath;
        public ICapturedFrame Frame { get; private set; }
        
        public FileBrowsingDiscreteValuePropertyControl(IEnumFeature mainFeature, IPreviewControl previewControl, string initialDark, IColourSpace colourSpace) : base(mainFeature, previewControl, false)
        {
            _colourSpace = colourSpace;
            // _colourSpace must be set before this call, since LoadFrame reads its planes and bit
            // depth.
            LoadFrame(initialDark);
        }

        public override bool HasProperties => true;

        public override void ShowProperties(System.Windows.Forms.IWin32Window parentWindow)
        {
            var selectedFile = FrameLoader.BrowseForFrame(parentWindow, _filePath, "Frame", false);
            if (!string.IsNullOrEmpty(selectedFile))
            {
                LoadFrame(selectedFile);
            }
        }

        void LoadFrame(string selectedFile)
        {
            var frame = FrameLoader.Load(selectedFile, _colourSpace.ColorPlanes, _colourSpace.BitDepth, false, null);
            if (frame != null)
            {
                Frame?.Release();
                Frame = frame;
                _filePath = selectedFile;
            }
            else
            {
                MessageBox.Show("Frame could not be loaded.", "Invalid Frame", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
    }
}
