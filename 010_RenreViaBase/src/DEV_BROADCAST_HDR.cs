/*
 * Mirrors the Win32 DEV_BROADCAST_HDR header layout: a size, a device type and a reserved field,
 * each a 32-bit unsigned value.
 */
using AdvLib;
using RenreVia.Base.Interfaces;
using System.Security.Cryptography;

namespace RenreVia.Base
{
    public struct DEV_BROADCAST_HDR
    {
        public uint dbch_Size;
        public uint dbch_DeviceType;
        public uint dbch_Reserved;
    }
}
