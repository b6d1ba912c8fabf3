/*
 * Builds Pelrolia camera proxies and publishes the most recently constructed provider through a
 * static Instance, so the device enumerator can read the open device's info and hold the
 * open/close lock while it probes a camera itself.
 */
namespace RenreVia.Cameras.Pelrolia
{
    using System.Threading;
    using PInvoke.Pelrolia;
    using RenreVia.Base;
    using RenreVia.Base.Interfaces;

    public class PelroliaCaptureProvider : SimpleCaptureProvider
    {
        public override string ProviderDescription => "Pelrolia Cameras";

        public PelroliaCaptureProvider()
        {
            Instance = this;
        }

        internal static PelroliaCaptureProvider Instance { get; set; }

        protected override ICameraProxy BuildCameraProxy(DeviceTagData dtd)
        {
            return new PelroliaCameraProxy(dtd);
        }

        protected override void Dispose(bool bDisposing)
        {
            // Cleared on dispose of the current instance so the enumerator never locks or queries a
            // provider that has been torn down.
            if (ReferenceEquals(Instance, this))
                Instance = null;
            base.Dispose(bDisposing);
        }

        public DeviceInfo GetDeviceInfo()
        {
            // Returns null when there is no image provider or no current device; the enumerator
            // then opens the camera on its own.
            lock (_deviceOpenCloseLock)
                return ImageProvider?.CurrentDevice?.GetDeviceInfo();
        }

        public void ExitOpenCloseLock()
        {
            // Must pair with EnterOpenCloseLock on the same thread; Monitor.Exit throws if the
            // caller does not hold the lock.
            Monitor.Exit(_deviceOpenCloseLock);
        }

        public void EnterOpenCloseLock()
        {
            Monitor.Enter(_deviceOpenCloseLock);
        }
    }
}
