/*
 * Implements the Format7 and capture calls of the managed camera by copying between the managed
 * settings types and the NativeMethods structs, and passes every native result through Check.
 * Connect hands off to the base class, which creates the native context the first time. The native
 * calls reach the camera through Context, so they throw while the camera is not connected. Both
 * dispose and finalize release through ReleaseNative in the base class.
 */
using FlyCapture2;

namespace FlyCapture2Managed
{
   // ManagedCamera's lost C++/CLI bodies, over the native FlyCapture2 library's flat functions.
   public unsafe partial class ManagedCamera
   {
      public override void Connect( ManagedMELREMEXGuid mgdMELREMEXGuid )
      {
         ConnectNative( mgdMELREMEXGuid );
      }

      public Format7Info GetFormat7Info( Mode mode, ref bool supported )
      {
         // mode is the only input. The native call fills in every other field for that mode.
         var native = new NativeMethods.Format7Info { mode = (int)mode };
         NativeMethods.Check( NativeMethods.fc2GetFormat7Info( Context, ref native, out int isSupported ) );
         // Check has already thrown on a failing call, so supported changes only when the call
         // succeeds.
         supported = isSupported != 0;
         return new Format7Info
         {
            mode = mode,
            maxWidth = native.maxWidth,
            maxHeight = native.maxHeight,
            offsetHStepSize = native.offsetHStepSize,
            offsetVStepSize = native.offsetVStepSize,
            imageHStepSize = native.imageHStepSize,
            imageVStepSize = native.imageVStepSize,
            pixelFormatBitField = native.pixelFormatBitField,
            vendorPixelFormatBitField = native.vendorPixelFormatBitField,
            packetSize = native.packetSize,
            minPacketSize = native.minPacketSize,
            maxPacketSize = native.maxPacketSize,
            percentage = native.percentage,
         };
      }

      public void GetVideoModeAndFrameRate( ref VideoMode videoMode, ref FrameRate frameRate )
      {
         NativeMethods.Check( NativeMethods.fc2GetVideoModeAndFrameRate( Context, out int mode, out int rate ) );
         videoMode = (VideoMode)mode;
         frameRate = (FrameRate)rate;
      }

      /// <summary>Fills imageSettings with the current Format7 configuration.</summary>
      public void GetFormat7Configuration( Format7ImageSettings imageSettings, ref uint packetSize, ref float percentage )
      {
         // The results are written into the object passed in, and packetSize and percentage are
         // written through their ref parameters.
         NativeMethods.Check( NativeMethods.fc2GetFormat7Configuration( Context, out var native, out packetSize, out percentage ) );
         imageSettings.mode = (Mode)native.mode;
         imageSettings.offsetX = native.offsetX;
         imageSettings.offsetY = native.offsetY;
         imageSettings.width = native.width;
         imageSettings.height = native.height;
         imageSettings.pixelFormat = (PixelFormat)native.pixelFormat;
      }

      public Format7PacketInfo ValidateFormat7Settings( Format7ImageSettings imageSettings, ref bool settingsAreValid )
      {
         var native = ToNative( imageSettings );
         // The validity flag is stored before Check runs, so settingsAreValid is set even when the
         // call goes on to throw.
         var error = NativeMethods.fc2ValidateFormat7Settings( Context, ref native, out int valid, out var packet );
         settingsAreValid = valid != 0;
         NativeMethods.Check( error );
         return new Format7PacketInfo
         {
            recommendedBytesPerPacket = packet.recommendedBytesPerPacket,
            maxBytesPerPacket = packet.maxBytesPerPacket,
            unitBytesPerPacket = packet.unitBytesPerPacket,
         };
      }

      public void SetFormat7Configuration( Format7ImageSettings imageSettings, uint packetSize )
      {
         var native = ToNative( imageSettings );
         // ToNative converts mode and pixelFormat back to their numeric codes; packetSize is
         // passed through unchanged.
         NativeMethods.Check( NativeMethods.fc2SetFormat7Configuration( Context, ref native, packetSize ) );
      }

      public void StartCapture()
      {
         NativeMethods.Check( NativeMethods.fc2StartCapture( Context ) );
      }

      public void StopCapture()
      {
         NativeMethods.Check( NativeMethods.fc2StopCapture( Context ) );
      }

      /// <summary>
      /// The casts depend on the managed enums using the same numeric codes as the native library.
      /// </summary>
      private static NativeMethods.Format7ImageSettings ToNative( Format7ImageSettings s )
      {
         return new NativeMethods.Format7ImageSettings
         {
            mode = (int)s.mode,
            offsetX = s.offsetX,
            offsetY = s.offsetY,
            width = s.width,
            height = s.height,
            pixelFormat = (uint)s.pixelFormat,
         };
      }

      /// <summary>
      /// Dispose and finalize share ReleaseNative, which disconnects and destroys only a context
      /// this object created.
      /// </summary>
      private void DisposeNative()
      {
         ReleaseNative();
      }

      private void FinalizeNative()
      {
         ReleaseNative();
      }
   }
}
