/*
 * Capabilities a caller queries one at a time through ICaptureProvider.GetCapability, each
 * answered as a bool.
 */
namespace RenreVia.Interfaces
{
	public enum DeviceCapability
	{
		SupportsVideoCapture = 0,
		SupportsStillCapture = 1,
		SupportsFrameTransform = 2,
		SupportsFrameCounter = 3,
		NeedsInitControlsWithStartCapture = 4,
	    CanPauseCapture = 5
	}
}
