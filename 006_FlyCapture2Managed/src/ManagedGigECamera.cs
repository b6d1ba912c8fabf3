/*
 * GigE camera wrapper that starts unattached and adds a GVCP register write that forwards with a
 * false final flag. On disposal it runs native teardown before base cleanup.
 */
using System.Runtime.ExceptionServices;

namespace FlyCapture2Managed
{
   public unsafe partial class ManagedGigECamera : ManagedCameraBase
   {
      public ManagedGigECamera()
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

      public void WriteGVCPRegister( uint address, uint value )
      {
         WriteGVCPRegister( address, value, false );
      }

      [HandleProcessCorruptedStateExceptions]
      protected override void Dispose( bool disposing )
      {
         if ( disposing )
         {
            // The finally block makes base.Dispose run even when native teardown throws.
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
