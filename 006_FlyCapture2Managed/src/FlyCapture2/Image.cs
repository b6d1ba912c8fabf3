using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace FlyCapture2
{
   /// <summary>
   /// Opaque mirror of the native FlyCapture2::Image, with the static helpers the wrapper calls.
   /// </summary>
   [StructLayout( LayoutKind.Sequential, Size = 8 )]
   [NativeCppClass]
   public struct Image
   {
      [DllImport( NativeMethods.Library, EntryPoint = "fc2DetermineBitsPerPixel" )]
      public static extern uint DetermineBitsPerPixel( PixelFormat format );

      [DllImport( NativeMethods.Library, EntryPoint = "fc2GetDefaultColorProcessing" )]
      public static extern ColorProcessingAlgorithm GetDefaultColorProcessing();

      [DllImport( NativeMethods.Library, EntryPoint = "fc2GetDefaultOutputFormat" )]
      public static extern PixelFormat GetDefaultOutputFormat();
   }
}
