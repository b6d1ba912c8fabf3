/*
 * Image wrapper around a native image pointer that also exposes stored GDI+ and WPF bitmap
 * objects. Static members translate between managed and native pixel-format and color-processing
 * enums by numeric cast, so each pair of enums must share values. Disposal calls DisposeNative
 * when explicit and FinalizeNative from the finalizer.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Windows.Media.Imaging;

namespace FlyCapture2Managed
{
   public unsafe partial class ManagedImage : IDisposable
   {
      private FlyCapture2.Image* m_pImage;
      private System.Drawing.Bitmap m_bitmap;
      private BitmapSource m_bitmapsource;
      private WriteableBitmap m_writeablebitmap;

      //
      // Static functions
      //
      public static uint DetermineBitsPerPixel( PixelFormat format )
      {
         // Example: PixelFormatMono8 is passed as the int 0x80000000, unchanged.
         return FlyCapture2.Image.DetermineBitsPerPixel( (FlyCapture2.PixelFormat)format );
      }


      public static ColorProcessingAlgorithm defaultColorProcessingAlgorithm
      {
         get
         {
            return (ColorProcessingAlgorithm)FlyCapture2.Image.GetDefaultColorProcessing();
         }
      }


      public static PixelFormat defaultOutputPixelFormat
      {
         get
         {
            return (PixelFormat)FlyCapture2.Image.GetDefaultOutputFormat();
         }
      }


      //
      // Methods to retrieve internal components (Bitmap, BitmapSource).
      //
      public System.Drawing.Bitmap bitmap
      {
         get
         {
            // Returns the stored field as is, and nothing in these getters creates or converts a
            // bitmap, so the result can be null.
            return m_bitmap;
         }
      }

      public void* GetRawNativeImagePointer()
      {
         return (void*)m_pImage;
      }

      internal bool IsNativeImageValid()
      {
         // True only while a native image pointer is held.
         return ( m_pImage != null );
      }

      public BitmapSource bitmapsource
      {
         get
         {
            return m_bitmapsource;
         }
      }

      public WriteableBitmap writeableBitmap
      {
         get
         {
            return m_writeablebitmap;
         }
      }

      internal FlyCapture2.Image* GetNativeImage()
      {
         // Internal twin of GetRawNativeImagePointer, typed for native calls.
         return m_pImage;
      }

      //
      // Destructor/Finalizer
      //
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
