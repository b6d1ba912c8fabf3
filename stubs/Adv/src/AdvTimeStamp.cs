// Stands in for Adv (the ADV video recorder library, AdvLib), not served on NuGet: a UTC time stamp, or "missing".

using System;

namespace Adv
{
    public struct AdvTimeStamp
    {
        /// <summary>UTC ticks (100 ns since 0001-01-01); -1 when missing.</summary>
        internal long Ticks { get; private set; }

        public static AdvTimeStamp Missing => new AdvTimeStamp { Ticks = -1 };

        public static AdvTimeStamp FromDateTime(DateTime dateTime)
        {
            var utc = dateTime.Kind == DateTimeKind.Local ? dateTime.ToUniversalTime() : dateTime;
            return new AdvTimeStamp { Ticks = utc.Ticks };
        }
    }
}
