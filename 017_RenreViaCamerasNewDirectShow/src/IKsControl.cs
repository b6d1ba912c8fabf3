/*
 * Imports the kernel-streaming control interface through IUnknown, so managed code can send
 * property requests to a filter; the method order fixes the vtable slots.
 */
using System;
using System.Runtime.InteropServices;

namespace RenreVia.Cameras.NewDirectShow
{
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("28F54685-06FD-11D2-B27A-00A0C9223196")]
    public interface IKsControl
    {
        /// <summary>
        /// SPC900Proxy calls this with unmanaged buffers: a 40-byte request and a 72-byte reply.
        /// </summary>
        void KsProperty(IntPtr Property, uint PropertyLength, IntPtr PropertyData, uint DataLength, out uint BytesReturned);

        void KsMethod(KsPropertyOrMethod Method, uint MethodLength, IntPtr MethodData, uint DataLength, out uint BytesReturned);

        void KsEvent(KsPropertyOrMethod Event, uint EventLength, IntPtr EventData, uint DataLength, out uint BytesReturned);
    }
}
