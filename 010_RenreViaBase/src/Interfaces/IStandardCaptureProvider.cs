/*
 * Capture provider adding events before a frame is displayed and when one is captured, plus
 * writing a capture histogram to a file.
 */
using System;
using System.Drawing.Imaging;
using RenreVia.Base.FileWriters;

namespace RenreVia.Base.Interfaces
{
    public interface IStandardCaptureProvider : ICaptureProvider, IPreviewControl, IDisposable
    {
        event EventHandler<FrameDisplayEventArgs> BeforeFrameDisplay;
        event EventHandler<FrameCapturedEventArgs> FrameCaptured;
        void WriteCaptureHistogram(string filename);
    }
}
