/*
 * Reads 8-bit samples for the base stacker and scales each by 128 before it is summed.
 */
using System;
using RenreVia.Base.Interfaces;

namespace RenreVia.FrameTransforms.LiveStacking
{
    /// <summary>
    /// Stacks 8-bit frames; samples are stored times 128.
    /// </summary>
    public class LiveStackProcessor8bpp : LiveStackProcessorBase
    {
        public LiveStackProcessor8bpp(int width, int height, int colorPlanes, ColourSpaceId colourSpaceId)
            : base(width, height, colorPlanes, 8, colourSpaceId)
        {
        }

        /// <summary>
        /// Example: a sample of 200 is summed as 25600, and GetStackAsFrame divides by frames times
        /// 128 to get the mean back.
        /// </summary>
        protected override uint SampleScale => 128;

        protected override unsafe uint ReadSample(IntPtr buffer, int index) => ((byte*)buffer)[index];
    }
}
