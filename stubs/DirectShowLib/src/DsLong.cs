// Stands in for DirectShowLib (DirectShow for .NET), a wrapper of Windows' DirectShow, which this
// platform has not: a boxed 64-bit reference time (100 ns units).

namespace DirectShowLib
{
    public class DsLong
    {
        private readonly long _value;

        public DsLong(long value)
        {
            _value = value;
        }

        public static implicit operator long(DsLong value)
        {
            return value._value;
        }

        public static implicit operator DsLong(long value)
        {
            return new DsLong(value);
        }

        public override string ToString()
        {
            return _value.ToString();
        }
    }
}
