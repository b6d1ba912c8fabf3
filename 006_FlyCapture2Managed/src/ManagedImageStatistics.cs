/*
 * Wraps native image statistics and gathers every per-channel figure in one call. Native state is
 * released only on explicit disposal.
 */
using System;

namespace FlyCapture2Managed
{
   public unsafe partial class ManagedImageStatistics : IDisposable
   {
      private FlyCapture2.ImageStatistics* m_pImageStats;

      public void GetStatistics( StatisticsChannel channel, ref uint rangeMin, ref uint rangeMax,
         ref uint pixelValueMin, ref uint pixelValueMax, ref uint numPixelValues, ref float mean, int[] histogram )
      {
         // Each getter fills its ref arguments in turn, and the histogram array goes to
         // GetHistogram, which writes into the caller's array.
         GetRange( channel, ref rangeMin, ref rangeMax );
         GetPixelValueRange( channel, ref pixelValueMin, ref pixelValueMax );
         GetNumPixelValues( channel, ref numPixelValues );
         GetMean( channel, ref mean );
         GetHistogram( channel, histogram );
      }

      internal FlyCapture2.ImageStatistics* GetNativeImageStatistics()
      {
         return m_pImageStats;
      }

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
