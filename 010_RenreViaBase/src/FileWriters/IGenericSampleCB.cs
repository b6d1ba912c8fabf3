/*
 * COM callback interface receiving DirectShow media samples; PreserveSig makes each method return
 * its HRESULT as an int instead of throwing.
 */
using DirectShowLib;
using System.Runtime.InteropServices;
namespace RenreVia.Base.FileWriters
{
    [Guid("33B9EE57-1067-45fa-B12D-C37517F09FC0"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IGenericSampleCB
    {
        [PreserveSig]
        int SampleCallback(IMediaSample pSample);
        [PreserveSig]
        int DeliveryFailed();
        [PreserveSig]
        int DeliveryFailedEx(int hr);
    }
}
