namespace RenreVia.Cameras.NewDirectShow
{
    /// <summary>
    /// Enumerates DirectShow video input devices for <see cref="CaptureProvider"/> under the
    /// "DirectShow Cameras (New Code)" heading.
    /// </summary>
    public class NewDirectShowDeviceEnumerator : DeviceEnumerator<CaptureProvider>
    {
        public NewDirectShowDeviceEnumerator() : base(Resources.CaptureProvider_ProviderDescription_DirectShow_Cameras__New_Code_)
        {
        }
    }
}
