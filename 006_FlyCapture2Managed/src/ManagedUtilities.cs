/*
 * Static holder for the command callback delegates shared by all callers. The private constructor
 * blocks creating instances from outside the class.
 */
using System;

namespace FlyCapture2Managed
{
   public class ManagedUtilities : IDisposable
   {
      internal static AsyncCommandCallback m_externalDelegate;
      internal static CommandCallbackDelegate m_internalDelegate;

      private ManagedUtilities()
      {
      }

      protected virtual void Dispose( bool disposing )
      {
      }

      public void Dispose()
      {
         Dispose( true );
         GC.SuppressFinalize( this );
      }
   }
}
