/*
 * Declares the P/Invoke entry points of the native FlyCapture2 library, the sequential structs
 * they fill, and Check, which turns a non-zero result into an FC2Exception. The camera and bus
 * wrappers copy between their managed types and these structs: flags travel as ints, with non-zero
 * read as true and 0 or 1 written back. Each struct's field order and types are the layout the
 * native side reads, so reordering or retyping one field shifts every field after it. Most wrapper
 * calls pass their result straight to Check; the disconnect and destroy calls in ReleaseNative are
 * the exception.
 */
using System;
using System.Runtime.InteropServices;

namespace FlyCapture2
{
   /// <summary>
   /// The flat functions of the native FlyCapture2 library (FlyCapture2.dll; on Mono the stand-in
   /// libFlyCapture2.so from stubs/native/FlyCapture2) and the structures they fill. Each returns
   /// 0 or an error code.
   /// </summary>
   internal static class NativeMethods
   {
      /// <summary>
      /// Every DllImport in this class names this constant, and so do the static imports on the
      /// CameraBase and Image mirror structs.
      /// </summary>
      internal const string Library = "FlyCapture2.dll";

      /// <summary>
      /// fc2GetProperty and fc2SetProperty take this by ref, so type must be set before the call;
      /// it selects which property is read or written.
      /// </summary>
      [StructLayout( LayoutKind.Sequential )]
      internal struct Property
      {
         public int type, present, absControl, onePush, onOff, autoManualMode;
         public uint valueA, valueB;
         public float absValue;
      }

      /// <summary>
      /// Only type is an input; the native call fills the remaining support flags and the raw and
      /// absolute ranges.
      /// </summary>
      [StructLayout( LayoutKind.Sequential )]
      internal struct PropertyInfo
      {
         public int type, present, autoSupported, manualSupported, onOffSupported, onePushSupported, absValSupported, readOutSupported;
         public uint min, max;
         public float absMin, absMax;
      }

      /// <summary>
      /// The caller sets mode, and the native call fills the limits and step sizes for that mode.
      /// </summary>
      [StructLayout( LayoutKind.Sequential )]
      internal struct Format7Info
      {
         public int mode;
         public uint maxWidth, maxHeight, offsetHStepSize, offsetVStepSize, imageHStepSize, imageVStepSize,
            pixelFormatBitField, vendorPixelFormatBitField, packetSize, minPacketSize, maxPacketSize;
         public float percentage;
      }

      /// <summary>
      /// pixelFormat is a uint so that it can be cast directly to and from the PixelFormat enum,
      /// which is also backed by uint.
      /// </summary>
      [StructLayout( LayoutKind.Sequential )]
      internal struct Format7ImageSettings
      {
         public int mode;
         public uint offsetX, offsetY, width, height, pixelFormat;
      }

      /// <summary>
      /// Only ValidateFormat7Settings produces this struct, as an out value.
      /// </summary>
      [StructLayout( LayoutKind.Sequential )]
      internal struct Format7PacketInfo
      {
         public uint recommendedBytesPerPacket, maxBytesPerPacket, unitBytesPerPacket;
      }

      [DllImport( Library )] internal static extern int fc2CreateContext( out IntPtr context );
      [DllImport( Library )] internal static extern int fc2DestroyContext( IntPtr context );
      [DllImport( Library )] internal static extern int fc2GetNumOfCameras( out uint numCameras );
      /// <summary>
      /// The guid array must hold four words; the bus manager allocates exactly four before this
      /// call.
      /// </summary>
      [DllImport( Library )] internal static extern int fc2GetCameraFromIndex( uint index, [Out] uint[] guid );
      [DllImport( Library )] internal static extern int fc2Connect( IntPtr context, uint[] guid );
      [DllImport( Library )] internal static extern int fc2Disconnect( IntPtr context );
      [DllImport( Library )] internal static extern int fc2GetPropertyInfo( IntPtr context, ref PropertyInfo info );
      [DllImport( Library )] internal static extern int fc2GetProperty( IntPtr context, ref Property prop );
      [DllImport( Library )] internal static extern int fc2SetProperty( IntPtr context, ref Property prop );
      [DllImport( Library )] internal static extern int fc2GetVideoModeAndFrameRate( IntPtr context, out int videoMode, out int frameRate );
      [DllImport( Library )] internal static extern int fc2GetFormat7Info( IntPtr context, ref Format7Info info, out int supported );
      [DllImport( Library )] internal static extern int fc2GetFormat7Configuration( IntPtr context, out Format7ImageSettings settings, out uint packetSize, out float percentage );
      [DllImport( Library )] internal static extern int fc2ValidateFormat7Settings( IntPtr context, ref Format7ImageSettings settings, out int valid, out Format7PacketInfo packetInfo );
      [DllImport( Library )] internal static extern int fc2SetFormat7Configuration( IntPtr context, ref Format7ImageSettings settings, uint packetSize );
      [DllImport( Library )] internal static extern int fc2StartCapture( IntPtr context );
      [DllImport( Library )] internal static extern int fc2StopCapture( IntPtr context );
      [DllImport( Library )] internal static extern int fc2WriteRegister( IntPtr context, uint address, uint value );
      [DllImport( Library )] internal static extern int fc2SetGPIOPinDirection( IntPtr context, uint pin, uint direction );
      [DllImport( Library )] internal static extern int fc2GigECameraCall( IntPtr context );
      /// <summary>
      /// This entry point returns a pointer to ANSI text instead of an error code; Check reads that
      /// text with Marshal.PtrToStringAnsi.
      /// </summary>
      [DllImport( Library )] internal static extern IntPtr fc2ErrorToDescription( int error );

      /// <summary>Throws FC2Exception with the library's description of a non-zero error.</summary>
      internal static void Check( int error )
      {
         // Zero means success. For any other code Check throws, so callers never look at the codes
         // themselves.
         if ( error != 0 )
         {
            throw new FlyCapture2Managed.FC2Exception( Marshal.PtrToStringAnsi( fc2ErrorToDescription( error ) ) );
         }
      }
   }
}
