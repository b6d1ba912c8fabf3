/*
 * Accepts any size: returns the desired size unchanged with an empty message and ignores the
 * bounds.
 */
using System;
using System.Drawing;

namespace RenreVia.Base.PropertyControls
{
    class NullSizeVerifier : ISizeVerification
    {
        public Tuple<string, Size> Verify(Size szDesired, Size min, Size max)
        {
            return Tuple.Create("", szDesired);
        }
    }
}
