// Stands in for GMFBridgeLib.GMFBridgeController (GMFBridge.dll's COM interop): the controller
// that links a sink filter in one DirectShow graph to a source filter in another.
namespace GMFBridgeLib
{
    public interface GMFBridgeController
    {
        void AddStream(int bVideo, eFormatType AllowedTypes, int bDiscardUnconnected);

        object InsertSinkFilter(object pGraph);

        object InsertSourceFilter(object pUnkSourceGraphSinkFilter, object pRenderGraph);

        void BridgeGraphs(object pSourceGraphSinkFilter, object pRenderGraphSourceFilter);
    }
}
