using System.Reflection;
using RenreVia.Base;

// InterfaceFactory finds the camera plug-ins in the program folder by this attribute.
[assembly: AssemblyTitle("RenreVia.Cameras.Fake")]
[assembly: DeviceEnumeratorClass("RenreVia.Cameras.Fake.FakeDeviceEnumerator")]
