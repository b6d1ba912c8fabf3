// Stands in for DirectShowLib (DirectShow for .NET), a wrapper of Windows' DirectShow, which this
// platform has not: a system device; the video input category holds one simulated webcam.

using System;
using System.Runtime.InteropServices.ComTypes;

namespace DirectShowLib
{
    public class DsDevice
    {
        public DsDevice(IMoniker moniker, string name, string devicePath)
        {
            Mon = moniker;
            Name = name;
            DevicePath = devicePath;
        }

        public IMoniker Mon { get; }

        public string Name { get; }

        public string DevicePath { get; }

        internal const string SimulatedWebcamPath = @"\\?\simulated#webcam#0";

        /// <summary>There is no DirectShow device enumerator on this platform: the video input
        /// category lists the one simulated webcam, any other category nothing.</summary>
        public static DsDevice[] GetDevicesOfCat(Guid category)
        {
            return category == FilterCategory.VideoInputDevice
                ? new[] {new DsDevice(new SimulatedMoniker(), "Simulated Webcam", SimulatedWebcamPath)}
                : new DsDevice[0];
        }
    }
}
