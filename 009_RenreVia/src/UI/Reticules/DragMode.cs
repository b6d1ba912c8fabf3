/*
 * Bit flags for the reticule drag target; corners OR two edge bits, e.g. NE = 1|2 = 3.
 */
using System;

namespace RenreVia.UI.Reticules
{
    [Flags]
    internal enum DragMode
    {
        None = 0,
        N = 1,
        E = 2,
        S = 4,
        W = 8,
        Body = 16,
        NE = 3,
        SE = 6,
        NW = 9,
        SW = 12,
    }
}
