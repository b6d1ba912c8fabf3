/*
 * Declares lookups of a typed interface and of a video pin on a filter.
 */
using DirectShowLib;

namespace RenreVia.Cameras.NewDirectShow
{
	public interface ISampleCaptureGraphBuilder
	{
		T FindInterface<T>(IBaseFilter baseFilter) where T : class;

		IPin FindVideoPin(IBaseFilter baseFilter);
	}

}
