/*
 * Gives the managed camera classes their native context and the calls for properties, GPIO pins
 * and registers. ConnectNative creates a context on the first connect and records that this object
 * owns it in m_isLocal. ReleaseNative disconnects and destroys only a context it owns, and clears
 * the pointer in every case. Every other call goes through Context, which throws while the pointer
 * is null, so a call made before Connect or after release raises FC2Exception instead of passing a
 * null handle.
 */
using System;
using FlyCapture2;

namespace FlyCapture2Managed
{
   // The camera members whose C++/CLI bodies were lost: they reach the native FlyCapture2 library
   // through its flat functions (NativeMethods); m_pNativeCamBase is the native camera context.
   public abstract unsafe partial class ManagedCameraBase
   {
      internal IntPtr Context
      {
         get
         {
            // The pointer is null both before the first connect and after ReleaseNative.
            if ( m_pNativeCamBase == null )
            {
               throw new FC2Exception( "Camera is not connected." );
            }
            return (IntPtr)m_pNativeCamBase;
         }
      }

      /// <summary>Creates a native context if this wrapper has none, then connects it to the camera.</summary>
      protected void ConnectNative( ManagedMELREMEXGuid guid )
      {
         // A second connect reuses the existing context and does not create another one.
         if ( m_pNativeCamBase == null )
         {
            NativeMethods.Check( NativeMethods.fc2CreateContext( out IntPtr context ) );
            m_pNativeCamBase = (FlyCapture2.CameraBase*)context;
            // This flag marks the context as owned; ReleaseNative destroys a context only when it
            // is set, and otherwise just drops the pointer.
            m_isLocal = true;
         }
         // The GUID is sent as a new four-word array in the order value0 to value3.
         NativeMethods.Check( NativeMethods.fc2Connect( (IntPtr)m_pNativeCamBase, new[] { guid.value0, guid.value1, guid.value2, guid.value3 } ) );
      }

      /// <summary>Disconnects and, when this wrapper made the context, destroys it.</summary>
      protected void ReleaseNative()
      {
         if ( m_pNativeCamBase != null && m_isLocal )
         {
            // The results of disconnect and destroy are not checked, so release never throws on a
            // native failure, including when it runs from a finalizer.
            NativeMethods.fc2Disconnect( (IntPtr)m_pNativeCamBase );
            NativeMethods.fc2DestroyContext( (IntPtr)m_pNativeCamBase );
         }
         // The pointer is cleared even when the context is not owned, so Context will throw
         // afterwards.
         m_pNativeCamBase = null;
      }

      public virtual CameraProperty GetProperty( PropertyType propertyType )
      {
         // Only type is set before the call; the native call fills the flags and values that are
         // copied out below.
         var native = new NativeMethods.Property { type = (int)propertyType };
         NativeMethods.Check( NativeMethods.fc2GetProperty( Context, ref native ) );
         return new CameraProperty( propertyType )
         {
            present = native.present != 0,
            absControl = native.absControl != 0,
            onePush = native.onePush != 0,
            onOff = native.onOff != 0,
            autoManualMode = native.autoManualMode != 0,
            valueA = native.valueA,
            valueB = native.valueB,
            absValue = native.absValue,
         };
      }

      public virtual CameraPropertyInfo GetPropertyInfo( PropertyType propertyType )
      {
         var native = new NativeMethods.PropertyInfo { type = (int)propertyType };
         NativeMethods.Check( NativeMethods.fc2GetPropertyInfo( Context, ref native ) );
         return new CameraPropertyInfo( propertyType )
         {
            present = native.present != 0,
            autoSupported = native.autoSupported != 0,
            manualSupported = native.manualSupported != 0,
            onOffSupported = native.onOffSupported != 0,
            onePushSupported = native.onePushSupported != 0,
            absValSupported = native.absValSupported != 0,
            readOutSupported = native.readOutSupported != 0,
            min = native.min,
            max = native.max,
            absMin = native.absMin,
            absMax = native.absMax,
         };
      }

      public virtual void SetProperty( CameraProperty camProperty, bool broadcast )
      {
         // Each bool becomes 1 or 0, the form the native Property struct uses.
         var native = new NativeMethods.Property
         {
            type = (int)camProperty.type,
            present = camProperty.present ? 1 : 0,
            absControl = camProperty.absControl ? 1 : 0,
            onePush = camProperty.onePush ? 1 : 0,
            onOff = camProperty.onOff ? 1 : 0,
            autoManualMode = camProperty.autoManualMode ? 1 : 0,
            valueA = camProperty.valueA,
            valueB = camProperty.valueB,
            absValue = camProperty.absValue,
         };
         NativeMethods.Check( NativeMethods.fc2SetProperty( Context, ref native ) );
      }

      public virtual void SetGPIOPinDirection( uint pin, uint direction, bool broadcast )
      {
         NativeMethods.Check( NativeMethods.fc2SetGPIOPinDirection( Context, pin, direction ) );
      }

      public virtual void WriteRegister( uint address, uint value, bool broadcast )
      {
         NativeMethods.Check( NativeMethods.fc2WriteRegister( Context, address, value ) );
      }
   }
}
