/*
 * Lists one provider's devices, supplies branding and per-device information, and creates the
 * capture provider used to open them.
 */
using System;
using System.Collections.Generic;

namespace RenreVia.Base.Interfaces
{
    public interface IDeviceEnumerator : IDisposable
    {
        IEnumerable<DeviceTagData> GetDevices();
        BrandingInfo GetBrandingInfo();
        DeviceInfo GetDeviceInfo(DeviceTagData dtd);
        string ProviderDescription { get; }
        bool IsDirectDriver { get; }
        ICaptureProvider CreateCaptureProvider();
    }
}
