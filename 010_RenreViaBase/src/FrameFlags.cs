/*
 * Bit flags recording what has happened to a frame. Each member is a distinct power of two, so
 * several can be combined with bitwise OR.
 */
using System;

namespace RenreVia.Base
{
    [Flags]
    public enum FrameFlags
    {
        None = 0,
        FromCamera = 1,
        Signed = 2,
        LevelStretch = 4,
        AlteredBitDepth = 8,
        PlaneCountChanged = 16,
        CutROI = 32,
        Debayered = 64,
        Dark = 128,
        Cloned = 256,
        LiveStackReget = 512,
        FlatCorrected = 1024,
        DarkSubtracted = 2048,
        Resent = 4096,
        HotPixelsFound = 8192,
        LiveStackDisplayFrame = 16384,
    }
}
