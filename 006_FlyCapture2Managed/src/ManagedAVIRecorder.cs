/*
 * Wraps a native AVI recorder pointer and releases it only on explicit disposal, because the
 * finalizer path does nothing here.
 */
using System;

namespace FlyCapture2Managed
{
   public unsafe partial class ManagedAVIRecorder : IDisposable
   {
      private FlyCapture2.AVIRecorder* m_pAVIRecorder;

      protected virtual void Dispose( bool disposing )
      {
         if ( disposing )
         {
            DisposeNative();
         }
      }

      public void Dispose()
      {
         Dispose( true );
         GC.SuppressFinalize( this );
      }
   }
}
