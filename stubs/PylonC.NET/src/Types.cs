// Stands in for PylonC.NET's handle types, grab result and enums (Basler pylon C API for .NET).
using System;

namespace PylonC.NET
{
    public struct PYLON_DEVICE_HANDLE
    {
        internal int Id;
        public bool IsValid => Id > 0;
    }

    public struct PYLON_STREAMGRABBER_HANDLE
    {
        internal int Id;
        public bool IsValid => Id > 0;
    }

    public struct PYLON_WAITOBJECT_HANDLE
    {
        internal int Id;
        public bool IsValid => Id > 0;
    }

    public struct PYLON_STREAMBUFFER_HANDLE : IEquatable<PYLON_STREAMBUFFER_HANDLE>
    {
        internal int Id;
        public bool IsValid => Id > 0;
        public bool Equals(PYLON_STREAMBUFFER_HANDLE other) => Id == other.Id;
        public override bool Equals(object obj) => obj is PYLON_STREAMBUFFER_HANDLE h && Equals(h);
        public override int GetHashCode() => Id;
    }

    public struct NODEMAP_HANDLE
    {
        internal int DeviceId;
        public bool IsValid => DeviceId > 0;
    }

    public struct NODE_HANDLE
    {
        internal int DeviceId;
        internal string Name;
        public bool IsValid => DeviceId > 0 && Name != null;
    }

    public enum EPylonGrabStatus
    {
        Idle, Queued, Grabbed, Canceled, Failed
    }

    public enum EGenApiNodeType
    {
        UnknownNodeType, ValueNode, BooleanNode, IntegerNode, FloatNode, StringNode, CommandNode,
        EnumerationNode, EnumEntryNode, CategoryNode
    }

    public struct PylonGrabResult_t
    {
        public PYLON_STREAMBUFFER_HANDLE hBuffer;
        public IntPtr pContext;
        public EPylonGrabStatus Status;
        public EPylonPixelType PixelType;
        public uint PayloadSize;
        public int SizeX;
        public int SizeY;
        public int OffsetX;
        public int OffsetY;
        public long BlockID;
        public long TimeStamp;
        public uint ErrorCode;
    }

    public enum EPylonPixelType
    {
        PixelType_Undefined = -1,
        PixelType_Mono8 = 0x01080001, PixelType_Mono8signed = 0x01080002, PixelType_Mono10 = 0x01100003,
        PixelType_Mono10packed = 0x010c0004, PixelType_Mono12 = 0x01100005, PixelType_Mono12packed = 0x010c0006,
        PixelType_Mono16 = 0x01100007, PixelType_BayerGR8 = 0x01080008, PixelType_BayerRG8 = 0x01080009,
        PixelType_BayerGB8 = 0x0108000a, PixelType_BayerBG8 = 0x0108000b, PixelType_BayerGR10 = 0x0110000c,
        PixelType_BayerRG10 = 0x0110000d, PixelType_BayerGB10 = 0x0110000e, PixelType_BayerBG10 = 0x0110000f,
        PixelType_BayerGR12 = 0x01100010, PixelType_BayerRG12 = 0x01100011, PixelType_BayerGB12 = 0x01100012,
        PixelType_BayerBG12 = 0x01100013, PixelType_RGB8packed = 0x02180014, PixelType_BGR8packed = 0x02180015,
        PixelType_RGBA8packed = 0x02200016, PixelType_BGRA8packed = 0x02200017, PixelType_RGB10packed = 0x02300018,
        PixelType_BGR10packed = 0x02300019, PixelType_RGB12packed = 0x0230001a, PixelType_BGR12packed = 0x0230001b,
        PixelType_RGB16packed = 0x02300033, PixelType_BayerGR12Packed = 0x010c002a, PixelType_BayerRG12Packed = 0x010c002b,
        PixelType_BayerGB12Packed = 0x010c002c, PixelType_BayerBG12Packed = 0x010c002d, PixelType_BayerGR16 = 0x0110002e,
        PixelType_BayerRG16 = 0x0110002f, PixelType_BayerGB16 = 0x01100030, PixelType_BayerBG16 = 0x01100031,
        PixelType_Mono10p = 0x010a0046, PixelType_Mono12p = 0x010c0047, PixelType_BayerBG10p = 0x010a0052,
        PixelType_BayerGB10p = 0x010a0054, PixelType_BayerGR10p = 0x010a0056, PixelType_BayerRG10p = 0x010a0058,
        PixelType_BayerBG12p = 0x010c0053, PixelType_BayerGB12p = 0x010c0055, PixelType_BayerGR12p = 0x010c0057,
        PixelType_BayerRG12p = 0x010c0059
    }

    /// <summary>Pinned native memory for one stream buffer.</summary>
    public sealed class PylonBuffer<T> : IDisposable where T : struct
    {
        public PylonBuffer(uint size, bool isNative = true)
        {
            Size = size;
            Pointer = System.Runtime.InteropServices.Marshal.AllocHGlobal((int)size);
        }

        public IntPtr Pointer { get; private set; }
        public uint Size { get; }

        public void Dispose()
        {
            if (Pointer != IntPtr.Zero) System.Runtime.InteropServices.Marshal.FreeHGlobal(Pointer);
            Pointer = IntPtr.Zero;
        }
    }

    public class GenApiException : Exception
    {
        public GenApiException(string message) : base(message) { }
    }
}
