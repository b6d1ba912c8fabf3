using System;
using RenreVia.Base.FileWriters;
namespace RenreVia.Base.Interfaces
{
    public interface ICaptureFileWriter : IDisposable
    {
        string Description { get; }
        string Extension { get; }
        int WrittenFrameCount { get; }

        /// <summary>
        /// LimitFrameCount has a setter, while WrittenFrameCount is read-only.
        /// </summary>
        int LimitFrameCount { get; set;}

        bool IsVideo { get; }
        /// <summary>
        /// Initialize takes the frame geometry and pixel format together with the file name
        /// provider and the device name.
        /// </summary>
        void Initialize(IFileNameProvider fnp, ColourSpaceId colourSpaceId, int width, int height, int bytesPerPixelElement, int significantBitDepth, int colourPlanes, string DeviceName);
        void WriteFrame(IntPtr pFrameData, int iDataSize, FrameInfo info);
        void WriteFrame(FrameReference frame);
        void Finish();
        ColourSpaceSupportLevel CanSupportFormat(ColourSpaceId colourSpaceId, Int32 bytesPerPixelElement, Int32 significantBitDepth, Int32 colourPlanes);
        /// <summary>
        /// Target planes and bit depth default to -1 when the caller passes no value.
        /// </summary>
        ICapturedFrame LoadFrame(string filePath, Int32 targetColorPlanes = -1, Int32 targetBitDepth = -1, bool flipVertical = false);
        IFileNameProvider FileNameProvider { get; }
        /// <summary>
        /// SetFrameIndex takes a total frame count.
        /// </summary>
        void SetFrameIndex(int totalFrames);
        void WriteHistogram(string histogramFileName);
        CaptureFormat CaptureFormat { get; }

        /// <summary>
        /// BeforeFirstFrameWritten is a property separate from WrittenFrameCount.
        /// </summary>
        bool BeforeFirstFrameWritten { get; }

        /// <summary>
        /// Called by the capture LockThread before stopping the thread to
        /// allow the writer a chance to do any clean-up immediately on the
        /// capture thread (for instance, on Windows if a media foundation sink
        /// is created on the main/UI thread it will block the capture thread whereas
        /// this method call is to allow a safer way to clean up where required)
        /// </summary>
        void CaptureThreadClosing();
    }
}
