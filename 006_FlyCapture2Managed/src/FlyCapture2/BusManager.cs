using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace FlyCapture2
{
   /// <summary>
   /// Opaque mirror of the native FlyCapture2::BusManager: only ever handled by pointer.
   /// </summary>
   [StructLayout( LayoutKind.Sequential, Size = 8 )]
   [NativeCppClass]
   public struct BusManager
   {
   }
}
