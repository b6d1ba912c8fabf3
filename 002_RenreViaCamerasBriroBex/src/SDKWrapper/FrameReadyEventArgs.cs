/*
 * Bundles a frame's raw data array with an image count so frame-ready event handlers receive both.
 */
using System;

namespace RenreVia.Cameras.BriroBex.SDKWrapper
{
    public class FrameReadyEventArgs: EventArgs
    {
        public FrameReadyEventArgs(Array rawData, int imgCount)
        {
            // Keeps a reference to the caller's array rather than a copy, so later changes to it
            // show here.
            Data = rawData;
            ImgCount = imgCount;
        }
        public Array Data { get; set; }
        public int ImgCount { get; set; }
    }
}
