using RenreVia.Base;

// The class InterfaceFactory<IDeviceEnumerator, DeviceEnumeratorClassAttribute> constructs from this assembly.
[assembly: DeviceEnumeratorClass("RenreVia.Cameras.Basler.BaslerDeviceEnumerator")]

// FrameUnpacker is internal; the tests check its 12-bit unpacking directly.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("RenreVia.Tests")]
