using System;
using RenreVia.Base.Interfaces;

namespace RenreVia.FrameTransforms.LiveStacking
{
    /// <summary>
    /// Stacks frames of more than 8 bits, two bytes a sample, stored as they are.
    /// </summary>
    public class LiveStackProcessor16bpp : LiveStackProcessorBase
    {
        public LiveStackProcessor16bpp(int width, int height, int colorPlanes, int bitDepth, ColourSpaceId colourSpaceId)
            : base(width, height, colorPlanes, bitDepth, colourSpaceId)
        {
        }

        protected override uint SampleScale => 1;

        protected override unsafe uint ReadSample(IntPtr buffer, int index) => ((ushort*)buffer)[index];
    }
}
