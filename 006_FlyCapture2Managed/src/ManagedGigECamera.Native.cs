/*
 * Implements the GigE-specific calls of the managed camera over one generic native entry point,
 * with its result passed through Check. Connect and release share the base class's context
 * handling, so these calls throw FC2Exception when there is no connection or when the native call
 * fails.
 */
using FlyCapture2;

namespace FlyCapture2Managed
{
   // ManagedGigECamera's lost C++/CLI bodies. The native library answers GigE-only calls for a
   // non-GigE camera with "not supported", which these raise as FC2Exception.
   public unsafe partial class ManagedGigECamera
   {
      public override void Connect( ManagedMELREMEXGuid mgdMELREMEXGuid )
      {
         ConnectNative( mgdMELREMEXGuid );
      }

      public void WriteGVCPRegister( uint address, uint value, bool broadcast )
      {
         // Every GigE method makes this same call. When it returns 0, the getters return newly
         // constructed settings objects and the binning values are left as they were.
         NativeMethods.Check( NativeMethods.fc2GigECameraCall( Context ) );
      }

      public GigEImageSettingsInfo GetGigEImageSettingsInfo()
      {
         NativeMethods.Check( NativeMethods.fc2GigECameraCall( Context ) );
         return new GigEImageSettingsInfo();
      }

      public GigEImageSettings GetGigEImageSettings()
      {
         NativeMethods.Check( NativeMethods.fc2GigECameraCall( Context ) );
         return new GigEImageSettings();
      }

      public void GetGigEImageBinningSettings( ref uint horzBinnningValue, ref uint vertBinnningValue )
      {
         NativeMethods.Check( NativeMethods.fc2GigECameraCall( Context ) );
      }

      public void SetGigEImageSettings( GigEImageSettings imageSettings )
      {
         NativeMethods.Check( NativeMethods.fc2GigECameraCall( Context ) );
      }

      /// <summary>
      /// Uses the same release path as ManagedCamera, so only a context this object created is
      /// destroyed.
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
