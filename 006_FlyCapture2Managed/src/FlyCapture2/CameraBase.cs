using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace FlyCapture2
{
   /// <summary>
   /// Opaque mirror of the native FlyCapture2::CameraBase: a pointer to it is the native camera
   /// context (FlyCapture2.dll).
   /// </summary>
   [StructLayout( LayoutKind.Sequential, Size = 8 )]
   [NativeCppClass]
   public unsafe struct CameraBase
   {
      [DllImport( NativeMethods.Library, EntryPoint = "fc2GetRegisterString" )]
      public static extern sbyte* GetRegisterString( uint registerValue );
   }
}
