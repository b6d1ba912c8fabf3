/*
 * A debayer output target that reports its pixel format and locks into a target buffer.
 */
using System.Drawing.Imaging;

namespace RenreVia.Base
{
    public interface IDebayerTarget
    {
        PixelFormat PixelFormat { get; }
        ITargetBuffer LockInMemory();
    }
}
