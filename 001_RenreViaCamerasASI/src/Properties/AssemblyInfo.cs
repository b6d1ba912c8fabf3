using RenreVia.Base;

// The host finds this plug-in's device enumerator by this attribute (InterfaceFactory).
[assembly: DeviceEnumeratorClass("RenreVia.Cameras.ASI.ASIDeviceEnumerator")]
