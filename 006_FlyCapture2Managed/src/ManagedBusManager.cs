/*
 * Holds a native bus manager pointer plus enumeration callbacks and converts four-part GUIDs
 * between managed and native layouts. Disposal goes to native teardown on both the explicit path
 * and the finalizer path.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;

namespace FlyCapture2Managed
{
   public unsafe partial class ManagedBusManager : IDisposable
   {
      private FlyCapture2.BusManager* m_pBusMgr;
      private EnumCallback m_hCallbackDelegate;
      /// <summary>
      /// Keeps references to the callback delegates so they stay reachable for as long as this
      /// object does.
      /// </summary>
      private List<EnumCallback> m_callbackDelegates;

      internal static void ConvertToNativeGuid( ManagedMELREMEXGuid mgdMELREMEXGuid, FlyCapture2.MELREMEXGuid* melremexGuid )
      {
         // Unchecked uint-to-int casts keep the bit pattern, so 0xFFFFFFFF is stored as -1.
         melremexGuid->value[ 0 ] = (int)mgdMELREMEXGuid.value0;
         melremexGuid->value[ 1 ] = (int)mgdMELREMEXGuid.value1;
         melremexGuid->value[ 2 ] = (int)mgdMELREMEXGuid.value2;
         melremexGuid->value[ 3 ] = (int)mgdMELREMEXGuid.value3;
      }


      internal static void ConvertToManagedGuid( FlyCapture2.MELREMEXGuid* melremexGuid, ManagedMELREMEXGuid mgdMELREMEXGuid )
      {
         // Reverses the cast above, turning -1 back into 0xFFFFFFFF.
         mgdMELREMEXGuid.value0 = (uint)melremexGuid->value[ 0 ];
         mgdMELREMEXGuid.value1 = (uint)melremexGuid->value[ 1 ];
         mgdMELREMEXGuid.value2 = (uint)melremexGuid->value[ 2 ];
         mgdMELREMEXGuid.value3 = (uint)melremexGuid->value[ 3 ];
      }

      [HandleProcessCorruptedStateExceptions]
      protected virtual void Dispose( bool disposing )
      {
         if ( disposing )
         {
            DisposeNative();
         }
         else
         {
            FinalizeNative();
         }
      }

      public void Dispose()
      {
         Dispose( true );
         GC.SuppressFinalize( this );
      }
   }
}
