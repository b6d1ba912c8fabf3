/*
 * Camera wrapper that starts unattached and, on disposal, tears down native state before letting
 * the base class clean up.
 */
using System.Runtime.ExceptionServices;

namespace FlyCapture2Managed
{
   public unsafe partial class ManagedCamera : ManagedCameraBase
   {
      public ManagedCamera()
      {
         try
         {
            m_pNativeCamBase = null;
            m_isLocal = false;
         }
         catch
         {
            // Base cleanup runs before the exception is rethrown.
            base.Dispose( true );

            throw;
         }
      }


      [HandleProcessCorruptedStateExceptions]
      protected override void Dispose( bool disposing )
      {
         if ( disposing )
         {
            // The finally block makes base.Dispose run even if native teardown throws, and the
            // finalizer branch below does the same.
            try
            {
               DisposeNative();
            }
            finally
            {
               base.Dispose( true );
            }
         }
         else
         {
            try
            {
               FinalizeNative();
            }
            finally
            {
               base.Dispose( false );
            }
         }
      }
   }
}
