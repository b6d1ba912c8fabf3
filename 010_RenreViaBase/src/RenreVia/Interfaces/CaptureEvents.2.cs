/*
 * Preview, capture, device-change and video-resize events a capture provider can signal.
 */
namespace RenreVia.Interfaces
{
	public enum CaptureEvents
	{
		StartPreview = 0,
		StopPreview = 1,
		StartCapture = 2,
		StopCapture = 3,
		DeviceChanged = 4,
		VideoResize = 5
	}
}
