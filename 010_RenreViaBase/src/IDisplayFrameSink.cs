/*
 * Display target that also reports pixel values, can be cleared, and attaches to a renderer.
 */
using System;

namespace RenreVia.Base
{
	public interface IDisplayFrameSink : IImageDisplay, IDisposable, IPixelValueProvider
	{
        void Clear();
        void AttachToUI(IFrameDisplay renderer);
    }
}
