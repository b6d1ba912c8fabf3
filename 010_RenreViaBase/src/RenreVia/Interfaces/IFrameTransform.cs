/*
 * Frame hook that receives a raw buffer pointer with its length, the sample time and the frame
 * geometry.
 */
using System;

namespace RenreVia.Interfaces
{
	public interface IFrameTransform
	{
		bool IsEndOfChainTransform { get; }
		void TransformFrame(double sampleTime, IntPtr pBuffer, int bufferLen, int width, int height, int bytesPerPixel);
	}
}
