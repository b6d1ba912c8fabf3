// Stands in for DirectShowLib (DirectShow for .NET), a wrapper of Windows' DirectShow, which this
// platform has not: a GUID passed where null means any.

using System;

namespace DirectShowLib
{
    public class DsGuid
    {
        private readonly Guid _guid;

        public DsGuid(Guid guid)
        {
            _guid = guid;
        }

        public static implicit operator DsGuid(Guid guid)
        {
            return new DsGuid(guid);
        }

        public static implicit operator Guid(DsGuid guid)
        {
            return guid == null ? Guid.Empty : guid._guid;
        }

        public override string ToString()
        {
            return _guid.ToString();
        }
    }
}
