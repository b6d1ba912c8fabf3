using RenreVia.Base.PropertyControls;

namespace RenreVia.Base
{
    public static class ResolutionExtensions
    {
        /// <summary>
        /// True when the pan and tilt ranges fit the current region size: the largest offset plus
        /// the region size gives the full (binned) sensor size. Only then do pan and tilt place the
        /// region on the sensor as expected.
        /// </summary>
        public static bool IsConsistentPanTilt(this IResolution resolution, IIntPropertyControl pan, IIntPropertyControl tilt)
        {
            var maxSize = resolution.GetMaxBinnedSize();
            var size = resolution.GetSize();
            return pan.Maximum + size.Width == maxSize.Width &&
                   tilt.Maximum + size.Height == maxSize.Height;
        }
    }
}
