// Stands in for MediaFoundation.dll (MF.Net), a wrapper of Windows' Media Foundation, which this
// platform has not: the major type and video subtypes the callers name (FOURCC/D3DFORMAT-based GUIDs).

using System;

namespace MediaFoundation
{
    public static class MFMediaType
    {
        public static readonly Guid Video = new Guid("73646976-0000-0010-8000-00AA00389B71");
        public static readonly Guid RGB8 = new Guid("00000029-0000-0010-8000-00AA00389B71");
        public static readonly Guid RGB24 = new Guid("00000014-0000-0010-8000-00AA00389B71");
        public static readonly Guid RGB32 = new Guid("00000016-0000-0010-8000-00AA00389B71");
        public static readonly Guid WMV3 = new Guid("33564D57-0000-0010-8000-00AA00389B71");
    }
}
