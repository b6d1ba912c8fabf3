// Stands in for DirectShowLib (DirectShow for .NET), a wrapper of Windows' DirectShow, which this
// platform has not: the format block types (Windows' FORMAT_* GUIDs).

using System;

namespace DirectShowLib
{
    public static class FormatType
    {
        public static readonly Guid VideoInfo = new Guid("05589f80-c356-11ce-bf01-00aa0055595a");
    }
}
