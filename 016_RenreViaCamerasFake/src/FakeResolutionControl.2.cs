/*
 * Resolution control for simulated cameras that keeps the current size and a sensor maximum and
 * lets callers add arbitrary sizes. GetSensorSize and GetMaxBinnedSize both report the maximum.
 * Both constructors register their choices before FinishInitialization.
 */
using System.Drawing;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Cameras.Fake
{
    /// <summary>
    /// StandardResolutionControl, except it lets you add resolutions.
    /// </summary>
    class FakeResolutionControl : CustomResolutionControlBase
    {
        public FakeResolutionControl(IPreviewControl previewControl) : base(previewControl)
        {
            // Default sensor is 3072x2048 with one offered size, 1280x960.
            this._maxWidth = 3072;
            this._maxHeight = 2048;
            this.AddChoice(1280, 960);

            this.FinishInitialization();
        }

        public FakeResolutionControl(IPreviewControl previewControl, Size maxSize, params Size[] sizes) : base(previewControl)
        {
            this._maxWidth = maxSize.Width;
            this._maxHeight = maxSize.Height;
            // Offers the full size first, then standard sizes that fit, then any extras; a null
            // params array is skipped.
            this.AddChoice(maxSize.Width, maxSize.Height);
            this.AddStandardResolutions(this._maxWidth, this._maxHeight);
            if (sizes != null)
            {
                foreach (var size in sizes)
                {
                    this.AddChoice(size.Width, size.Height);
                }
            }
            this.FinishInitialization();
        }

        public override Size GetSize()
        {
            return new Size(this._width, this._height);
        }

        public override Size GetSensorSize()
        {
            return new Size(this._maxWidth, this._maxHeight);
        }

        public override Size GetMaxBinnedSize()
        {
            return new Size(this._maxWidth, this._maxHeight);
        }

        /// <summary>
        /// Nothing to reconfigure on a size change; the cameras read GetSize on each grab.
        /// </summary>
        protected override void SizeChanged()
        {
        }

        /// <summary>
        /// Adds the size without the aspect-ratio check so any image's dimensions can be chosen,
        /// then selects it by its text, e.g. 800 and 600 give "800x600".
        /// </summary>
        public void SetSizeTo(int width, int height)
        {
            this.AddChoiceNoAspectCheck(width, height);
            this.Value = $"{width}x{height}";
        }

    }
}
