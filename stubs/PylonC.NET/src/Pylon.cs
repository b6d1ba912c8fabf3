// Stands in for PylonC.NET's Pylon class (Basler pylon C API for .NET): device enumeration, device
// and feature access, stream grabber. All calls go to one SimulatedCamera; no hardware.
using System;
using System.Collections.Generic;

namespace PylonC.NET
{
    public static class Pylon
    {
        public const uint cPylonAccessModeControl = 0x1;
        public const uint cPylonAccessModeStream = 0x2;

        private static readonly List<SimulatedCamera> _devices = new List<SimulatedCamera> { new SimulatedCamera() };

        internal static SimulatedCamera Device(int id)
        {
            if (id <= 0 || id > _devices.Count) throw new GenApiException("Invalid device handle");
            return _devices[id - 1];
        }

        private static SimulatedCamera Open(PYLON_DEVICE_HANDLE h)
        {
            var d = Device(h.Id);
            if (!d.IsOpen) throw new GenApiException("The device is not open");
            return d;
        }

        /// <summary>
        /// Initialize and Terminate do nothing here, so calls made without them still work, whereas
        /// pylon needs Initialize first.
        /// </summary>
        public static void Initialize() { }
        public static void Terminate() { }

        public static uint EnumerateDevices() => (uint)_devices.Count;

        public static string GetDeviceFriendlyName(uint index)
        {
            if (index >= _devices.Count) throw new GenApiException("Invalid device index");
            return SimulatedCamera.ModelName;
        }

        public static PYLON_DEVICE_HANDLE CreateDeviceByIndex(uint index)
        {
            if (index >= _devices.Count) throw new GenApiException("Invalid device index");
            return new PYLON_DEVICE_HANDLE { Id = (int)index + 1 };
        }

        /// <summary>
        /// The access mode is ignored, so the device opens the same way whatever bits are given.
        /// </summary>
        public static void DeviceOpen(PYLON_DEVICE_HANDLE h, uint accessMode)
        {
            var d = Device(h.Id);
            if (d.IsOpen) throw new GenApiException("The device is already open");
            d.IsOpen = true;
        }

        public static bool DeviceIsOpen(PYLON_DEVICE_HANDLE h) => h.IsValid && Device(h.Id).IsOpen;

        public static void DeviceClose(PYLON_DEVICE_HANDLE h) => Device(h.Id).IsOpen = false;

        /// <summary>
        /// Does nothing here, so the handle still works afterwards, whereas pylon frees the device
        /// behind it.
        /// </summary>
        public static void DestroyDevice(PYLON_DEVICE_HANDLE h) { }

        public static NODEMAP_HANDLE DeviceGetNodeMap(PYLON_DEVICE_HANDLE h)
        {
            Open(h);
            return new NODEMAP_HANDLE { DeviceId = h.Id };
        }

        public static bool DeviceFeatureIsImplemented(PYLON_DEVICE_HANDLE h, string name) => Open(h).Find(name) != null;
        public static bool DeviceFeatureIsAvailable(PYLON_DEVICE_HANDLE h, string name) => Open(h).Find(name)?.Available() ?? false;
        public static bool DeviceFeatureIsReadable(PYLON_DEVICE_HANDLE h, string name) => DeviceFeatureIsAvailable(h, name);
        public static bool DeviceFeatureIsWritable(PYLON_DEVICE_HANDLE h, string name)
        {
            var d = Open(h);
            var n = d.Find(name);
            return n != null && d.IsWritable(n);
        }

        public static long DeviceGetIntegerFeature(PYLON_DEVICE_HANDLE h, string name) => Open(h).GetInt(name);
        public static long DeviceGetIntegerFeatureMin(PYLON_DEVICE_HANDLE h, string name) => Open(h).GetIntMin(name);
        public static long DeviceGetIntegerFeatureMax(PYLON_DEVICE_HANDLE h, string name) => Open(h).GetIntMax(name);
        public static long DeviceGetIntegerFeatureInc(PYLON_DEVICE_HANDLE h, string name) => Open(h).GetIntInc(name);
        public static void DeviceSetIntegerFeature(PYLON_DEVICE_HANDLE h, string name, long value) => Open(h).SetInt(name, value);

        public static double DeviceGetFloatFeature(PYLON_DEVICE_HANDLE h, string name) => Open(h).GetFloat(name);
        public static double DeviceGetFloatFeatureMin(PYLON_DEVICE_HANDLE h, string name) => Open(h).GetFloatMin(name);
        public static double DeviceGetFloatFeatureMax(PYLON_DEVICE_HANDLE h, string name) => Open(h).GetFloatMax(name);
        public static void DeviceSetFloatFeature(PYLON_DEVICE_HANDLE h, string name, double value) => Open(h).SetFloat(name, value);

        public static bool DeviceGetBooleanFeature(PYLON_DEVICE_HANDLE h, string name) => Open(h).GetBool(name);
        public static void DeviceSetBooleanFeature(PYLON_DEVICE_HANDLE h, string name, bool value) => Open(h).SetBool(name, value);

        public static string DeviceFeatureToString(PYLON_DEVICE_HANDLE h, string name) => Open(h).ToStringValue(name);
        public static void DeviceFeatureFromString(PYLON_DEVICE_HANDLE h, string name, string value) => Open(h).FromStringValue(name, value);

        public static void DeviceExecuteCommandFeature(PYLON_DEVICE_HANDLE h, string name) => Open(h).Execute(name);

        // ---- stream grabber -----------------------------------------------------------------------

        public static uint DeviceGetNumStreamGrabberChannels(PYLON_DEVICE_HANDLE h) => 1;

        public static PYLON_STREAMGRABBER_HANDLE DeviceGetStreamGrabber(PYLON_DEVICE_HANDLE h, uint channel)
        {
            Open(h);
            return new PYLON_STREAMGRABBER_HANDLE { Id = h.Id };
        }

        public static void StreamGrabberOpen(PYLON_STREAMGRABBER_HANDLE g) => Device(g.Id);
        public static void StreamGrabberClose(PYLON_STREAMGRABBER_HANDLE g) { }
        public static PYLON_WAITOBJECT_HANDLE StreamGrabberGetWaitObject(PYLON_STREAMGRABBER_HANDLE g) => new PYLON_WAITOBJECT_HANDLE { Id = g.Id };
        /// <summary>
        /// The buffer count and size limits are ignored here, so registering more or larger buffers
        /// never fails, unlike pylon.
        /// </summary>
        public static void StreamGrabberSetMaxNumBuffer(PYLON_STREAMGRABBER_HANDLE g, uint n) { }
        public static void StreamGrabberSetMaxBufferSize(PYLON_STREAMGRABBER_HANDLE g, uint size) { }
        public static void StreamGrabberPrepareGrab(PYLON_STREAMGRABBER_HANDLE g) { }
        public static void StreamGrabberFinishGrab(PYLON_STREAMGRABBER_HANDLE g) { }

        public static PYLON_STREAMBUFFER_HANDLE StreamGrabberRegisterBuffer(PYLON_STREAMGRABBER_HANDLE g, ref PylonBuffer<byte> buffer)
            => new PYLON_STREAMBUFFER_HANDLE { Id = Device(g.Id).RegisterBuffer(buffer.Pointer, buffer.Size) };

        public static void StreamGrabberDeregisterBuffer(PYLON_STREAMGRABBER_HANDLE g, PYLON_STREAMBUFFER_HANDLE b) => Device(g.Id).DeregisterBuffer(b.Id);

        public static void StreamGrabberQueueBuffer(PYLON_STREAMGRABBER_HANDLE g, PYLON_STREAMBUFFER_HANDLE b, int context)
            => Device(g.Id).QueueBuffer(b.Id, new IntPtr(context));

        public static bool StreamGrabberRetrieveResult(PYLON_STREAMGRABBER_HANDLE g, out PylonGrabResult_t result)
            => Device(g.Id).RetrieveResult(out result);

        public static void StreamGrabberCancelGrab(PYLON_STREAMGRABBER_HANDLE g) => Device(g.Id).CancelGrab();

        public static bool WaitObjectWait(PYLON_WAITOBJECT_HANDLE w, uint timeoutMs) => Device(w.Id).WaitForResult(timeoutMs);

        /// <summary>
        /// Both error texts are always empty here, whereas pylon gives the message and detail of
        /// the last failed call.
        /// </summary>
        public static string GetLastErrorMessage() => "";
        public static string GetLastErrorDetail() => "";
    }
}
