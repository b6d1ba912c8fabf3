/*
 * Checks a desired size against a minimum and maximum, returning a message and a size.
 */
using System.Drawing;
namespace RenreVia.Base
{
    public interface ISizeVerification
    {
        System.Tuple<string, Size> Verify(Size szDesired, Size min, Size max);
    }
}
