/*
 * Shared base for camera wrappers that keeps a native camera pointer and forwards the shorter
 * overloads to their full forms with a false final flag. It also passes native camera events on to
 * managed listeners. Native event data arrives through OnNativeCameraEventCallback and is copied
 * into a ManagedEventCallbackData. It is then delivered first to options registered for a specific
 * event name, then to every option registered for all events. The two listener dictionaries are
 * keyed by ManagedEventOptions and created in the constructor.
 */
using System;
using System.Collections.Generic;

namespace FlyCapture2Managed
{
   public abstract unsafe partial class ManagedCameraBase : IDisposable
   {
      protected FlyCapture2.CameraBase* m_pNativeCamBase;
      protected bool m_isLocal;
      protected ImageEventCallback m_externalDelegate;
      protected ImageCallbackDelegate m_internalDelegate;
      protected ManagedCameraEventCallbackDelegate m_internalCameraEventDelegate;
      protected IntPtr m_p;
      protected Dictionary<ManagedEventOptions, NativeEventStruct> m_specificInternalCameraEvents;
      protected Dictionary<ManagedEventOptions, NativeEventStruct> m_allInternalCameraEvents;

      protected ManagedCameraBase()
      {
         m_specificInternalCameraEvents = new Dictionary<ManagedEventOptions, NativeEventStruct>();
         m_allInternalCameraEvents = new Dictionary<ManagedEventOptions, NativeEventStruct>();
      }

      public void SetCamera( IntPtr otherCamera )
      {
         m_pNativeCamBase = (FlyCapture2.CameraBase*)otherCamera.ToPointer();
         m_isLocal = false;
      }

      public virtual void Connect( ManagedMELREMEXGuid mgdMELREMEXGuid )
      {
      }

      public virtual void SetProperty( CameraProperty camProperty )
      {
         SetProperty( camProperty, false );
      }

      public virtual void SetGPIOPinDirection( uint pin, uint direction )
      {
         SetGPIOPinDirection( pin, direction, false );
      }

      public virtual void WriteRegister( uint address, uint value )
      {
         WriteRegister( address, value, false );
      }

      public static string GetRegisterString( uint registerVal )
      {
         // Copies the null-terminated native text into a new managed string.
         return new string( FlyCapture2.CameraBase.GetRegisterString( registerVal ) );
      }

      internal FlyCapture2.CameraBase* GetNativeCamera()
      {
         return m_pNativeCamBase;
      }

      protected void OnNativeCameraEventCallback( void* pCallbackData )
      {
         ManagedEventCallbackData data = new ManagedEventCallbackData();
         // The native callback data is read by byte offset: the name pointer at 8, the ID at 16
         // and the timestamp at 24.
         sbyte* eventName = *(sbyte**)( (byte*)pCallbackData + 8 );
         // A null name leaves EventName null.
         if ( eventName != null )
         {
            data.EventName = new string( eventName );
         }
         data.EventID = *(ulong*)( (byte*)pCallbackData + 16 );
         data.EventTimestamp = *(ulong*)( (byte*)pCallbackData + 24 );

         foreach ( KeyValuePair<ManagedEventOptions, NativeEventStruct> entry in m_specificInternalCameraEvents )
         {
            // This is ordinal string equality, so an option whose EventName is null matches events
            // that carry no name.
            if ( entry.Key.EventName == data.EventName )
            {
               entry.Key.EventCallbackFcn( data );
            }
         }

         // An option present in both dictionaries is invoked twice for a matching event.
         foreach ( KeyValuePair<ManagedEventOptions, NativeEventStruct> entry in m_allInternalCameraEvents )
         {
            entry.Key.EventCallbackFcn( data );
         }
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
