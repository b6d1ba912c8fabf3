/*
 * Flags where DontCare (3) is Positive (1) plus Negative (2), and DontKnow is 0.
 */
using System;
namespace RenreVia.Base.Interfaces
{
    [Flags]
    public enum FocusTravelDirection
    {
        DontKnow = 0,
        Positive = 1,
        Negative = 2,
        DontCare = 3
    }
}
