/*
 * Lists device names and opens one by name, given a source that can disable the UI.
 */
using RenreVia.Base.PropertyControls;

namespace RenreVia.Base.Interfaces
{
    public interface IFactory<out T>
    {
        string[] GetAvailableDevices();
        T OpenDevice(string deviceName, IUIDisableSource disableSource);
    }
}
