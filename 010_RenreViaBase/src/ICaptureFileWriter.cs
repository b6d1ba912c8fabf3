/*
 * Contract for a capture file writer. Initialize takes a FileNameProvider, the colour space and
 * the frame geometry. Frames go in through either WriteFrame overload, and Finish ends the output.
 * CanSupportFormat lets a caller rate a writer against a format before choosing it.
 */
using System;

namespace RenreVia.Base
{
	public interface ICaptureFileWriter : IDisposable
	{
		string Description { get; }
		string Extension { get; }
		int WrittenFrameCount { get; }
		void Initialize(FileNameProvider fnp, ColourSpaceId colourSpaceId, int width, int height, int bytesPerPixel, int significantBitDepth, int colourPlanes, string DeviceName);
		void WriteFrame(IntPtr pFrameData, int iDataSize);
		void WriteFrame(IRawFrame frame);
		void Finish();
		ColourSpaceSupportLevel CanSupportFormat(ColourSpaceId colourSpaceId, int bytesPerPixel, int significantBitDepth, int colourPlanes);
	}
}
