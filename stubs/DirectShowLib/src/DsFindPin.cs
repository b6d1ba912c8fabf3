// Stands in for DirectShowLib (DirectShow for .NET), a wrapper of Windows' DirectShow, which this
// platform has not: finding a filter's pin by direction and index.

using System;

namespace DirectShowLib
{
    public static class DsFindPin
    {
        /// <summary>The index-th pin of the given direction on the filter, or null.</summary>
        public static IPin ByDirection(IBaseFilter filter, PinDirection direction, int index)
        {
            if (filter == null || filter.EnumPins(out IEnumPins pins) < 0 || pins == null)
                return null;
            var one = new IPin[1];
            pins.Reset();
            while (pins.Next(1, one, IntPtr.Zero) == 0)
            {
                if (one[0].QueryPinInfo(out PinInfo info) == 0 && info.dir == direction)
                {
                    if (index == 0)
                        return one[0];
                    index--;
                }
            }
            return null;
        }
    }
}
