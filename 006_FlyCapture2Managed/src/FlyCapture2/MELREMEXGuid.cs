using System.Runtime.InteropServices;

namespace FlyCapture2
{
   /// <summary>
   /// Native mirror of the camera GUID: four 32-bit words.
   /// </summary>
   [StructLayout( LayoutKind.Sequential )]
   public unsafe struct MELREMEXGuid
   {
      public fixed int value[ 4 ];
   }
}
