// Stands in for GMFBridgeLib.eFormatType (GMFBridge.dll's COM interop): the stream types a bridge
// stream accepts.
namespace GMFBridgeLib
{
    public enum eFormatType
    {
        eUncompressed,
        eMuxInputs,
        eAny,
    }
}
