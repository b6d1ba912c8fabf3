/*
 * Event data carrying the old and new mounts through the wheel-changed event type.
 */
namespace RenreVia.Models
{
	public class SelectedMountChangedEventArgs : SelectedWheelChangedEventArgs
	{
		public Mount NewMount { get; set; }
		public Mount OldMount { get; set; }
	}
}
