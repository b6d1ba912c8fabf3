/*
 * Implements ICaptureFileWriter with no output. Initialize keeps only the file-name provider, each
 * WriteFrame call adds one to WrittenFrameCount, and SetFrameIndex can overwrite that count, which
 * BeforeFirstFrameWritten reads.
 */
using System;
using RenreVia.Base.FileWriters;
using RenreVia.Base.Interfaces;

namespace RenreVia.Base
{
    /// <summary>
    /// A writer that keeps nothing: frames are counted and released. Used when frames flow
    /// through the capture path without being saved.
    /// </summary>
    public class NullCaptureFileWriter : ICaptureFileWriter
    {
        public string Description => "None";
        public string Extension => "";
        public int WrittenFrameCount { get; private set; }
        public int LimitFrameCount { get; set; }
        public bool IsVideo => false;
        public IFileNameProvider FileNameProvider { get; private set; }
        public CaptureFormat CaptureFormat => CaptureFormat.None;
        public bool BeforeFirstFrameWritten => WrittenFrameCount == 0;

        public void Initialize(IFileNameProvider fnp, ColourSpaceId colourSpaceId, int width, int height, int bytesPerPixelElement, int significantBitDepth, int colourPlanes, string DeviceName)
        {
            FileNameProvider = fnp;
        }

        /// <summary>
        /// The data behind the pointer is never read; the caller still owns it.
        /// </summary>
        public void WriteFrame(IntPtr pFrameData, int iDataSize, FrameInfo info)
        {
            WrittenFrameCount++;
        }

        public void WriteFrame(FrameReference frame)
        {
            // This overload releases the frame it is handed; a null frame is still counted.
            frame?.Dispose();
            WrittenFrameCount++;
        }

        public void Finish()
        {
        }

        public ColourSpaceSupportLevel CanSupportFormat(ColourSpaceId colourSpaceId, int bytesPerPixelElement, int significantBitDepth, int colourPlanes)
        {
            // Every format is reported as Optimal, so this writer never rejects a capture format.
            return ColourSpaceSupportLevel.Optimal;
        }

        public ICapturedFrame LoadFrame(string filePath, int targetColorPlanes = -1, int targetBitDepth = -1, bool flipVertical = false)
        {
            // Nothing was saved, so there is nothing to load.
            return null;
        }

        public void SetFrameIndex(int totalFrames)
        {
            // Overwrites the count; with 0, BeforeFirstFrameWritten goes back to true.
            WrittenFrameCount = totalFrames;
        }

        public void WriteHistogram(string histogramFileName)
        {
        }

        public void CaptureThreadClosing()
        {
        }

        public void Dispose()
        {
        }
    }
}
