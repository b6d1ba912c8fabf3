/*
 * Declares an opaque 12-byte sequential value type matching a native error object.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace FlyCapture2
{
   [StructLayout( LayoutKind.Sequential, Size = 12 )]
   [NativeCppClass]
   public struct Error
   {
   }
}
