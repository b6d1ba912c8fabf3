using System;
using System.Runtime.InteropServices;

namespace RenreVia.Base
{
    /// <summary>
    /// Filter passed to RegisterDeviceNotification to ask for device-interface arrival and
    /// removal messages. A class, so that it is marshalled by reference as the native call
    /// expects; the field order must match the native structure.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public class DEV_BROADCAST_DEVICEINTERFACE
    {
        public int dbcc_size;
        public int dbcc_devicetype;
        public int dbcc_reserved;
        public Guid dbcc_classguid;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
        public string dbcc_name;
    }
}
