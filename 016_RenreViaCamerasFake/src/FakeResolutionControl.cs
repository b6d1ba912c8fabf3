/*
 * Offers resolution choices for the fake cameras and reports a fixed maximum size as both the
 * sensor size and the maximum binned size. Each constructor records the maximum, adds its choices
 * and calls FinishInitialization last. SetSizeTo can later add and select any size without the
 * aspect check.
 */
using System.Drawing;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Cameras.Fake
{
    internal class FakeResolutionControl : CustomResolutionControlBase
    {
        public FakeResolutionControl(IPreviewControl previewControl, Size maxSize, params Size[] sizes)
            : base(previewControl)
        {
            _maxWidth = maxSize.Width;
            _maxHeight = maxSize.Height;
            // The full maximum size is added first, ahead of the standard resolutions and any
            // extra sizes.
            AddChoice(maxSize.Width,maxSize.Height);
            AddStandardResolutions(_maxWidth,_maxHeight);
            // Null is accepted here, for example when a caller passes null explicitly as the
            // params array.
            if (sizes != null)
            {
                foreach (var sz in sizes)
                {
                    AddChoice(sz.Width, sz.Height);
                }
            }
            FinishInitialization();
        }

        public FakeResolutionControl(RenreVia.Base.Interfaces.IPreviewControl previewControl) : base(previewControl)
        {
            _maxWidth = 3072;
            _maxHeight = 2048;
            AddChoice(1280,960);
            FinishInitialization();
        }

        public override Size GetSize()
        {
            return new Size(_width,_height);
        }

        public override Size GetSensorSize()
        {
            return new Size(_maxWidth, _maxHeight);
        }
        
        public override Size GetMaxBinnedSize()
        {
            return new Size(_maxWidth, _maxHeight);
        }
        protected override void SizeChanged()
        {
        }

        /// <summary>
        /// Set the size to a custom value, adding it to the available
        /// choices without checking the aspect ratio.
        /// </summary>
        public  void SetSizeTo(int width, int height)
        {
            AddChoiceNoAspectCheck(width,height);
            // Value is set after the choice is added, so it names an existing choice; for example,
            // 800 by 600 becomes "800x600".
            Value = string.Format("{0}x{1}", width, height);
        }

        public override bool CanAddNewValues => true;
    }
}
