using RenreVia.Base;

// The class InterfaceFactory<IDeviceEnumerator, DeviceEnumeratorClassAttribute> constructs from this assembly.
[assembly: DeviceEnumeratorClass("RenreVia.Cameras.ASCOM.AscomDeviceEnumerator")]
