/*
 * Implements camera enumeration for the bus manager. Both the camera count and each camera's GUID
 * come from the native library through Check, so a failing call throws FC2Exception and no value
 * is returned.
 */
using FlyCapture2;

namespace FlyCapture2Managed
{
   // ManagedBusManager's lost C++/CLI bodies: camera count and GUIDs from the native library.
   public unsafe partial class ManagedBusManager
   {
      public ManagedBusManager()
      {
         m_callbackDelegates = new System.Collections.Generic.List<EnumCallback>();
      }

      public uint GetNumOfCameras()
      {
         NativeMethods.Check( NativeMethods.fc2GetNumOfCameras( out uint count ) );
         return count;
      }

      public ManagedMELREMEXGuid GetCameraFromIndex( uint index )
      {
         // The four native words are copied into the int fixed buffer of the mirror struct, and
         // ConvertToManagedGuid then builds the managed GUID from it.
         var words = new uint[ 4 ];
         NativeMethods.Check( NativeMethods.fc2GetCameraFromIndex( index, words ) );
         var native = new FlyCapture2.MELREMEXGuid();
         for ( var i = 0; i < 4; i++ )
         {
            native.value[ i ] = (int)words[ i ];
         }
         var guid = new ManagedMELREMEXGuid();
         ConvertToManagedGuid( &native, guid );
         return guid;
      }

      /// <summary>
      /// Only the pointer is cleared here; no native call is made.
      /// </summary>
      private void DisposeNative()
      {
         m_pBusMgr = null;
      }

      private void FinalizeNative()
      {
         m_pBusMgr = null;
      }
   }
}
