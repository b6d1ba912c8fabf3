/*
 * Starting, stopping and querying the live preview; ICaptureProvider extends this interface.
 */
using RenreVia.Base;

namespace RenreVia.Interfaces
{
	public interface IPreviewControl
	{
		bool Previewing { get; }
		void StopPreview();
		void StartPreview();
	}
}
