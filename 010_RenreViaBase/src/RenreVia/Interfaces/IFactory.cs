/*
 * Covariant factory that lists device names and opens a device by name.
 */
namespace RenreVia.Interfaces
{
	public interface IFactory<out T>
	{
		string[] GetAvailableDevices();
		T OpenDevice(string deviceName);
	}
}
