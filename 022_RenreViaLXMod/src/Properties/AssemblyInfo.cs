using RenreVia.Base;

// The classes InterfaceFactory constructs from this assembly: the serial LX control and the
// enumerator of LX-modified DirectShow cameras.
[assembly: LXControlClass("RenreVia.LXMod.SerialLXControl")]
[assembly: DeviceEnumeratorClass("RenreVia.LXMod.LX.SPCLXDeviceEnumerator")]

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("RenreVia.Tests")]
