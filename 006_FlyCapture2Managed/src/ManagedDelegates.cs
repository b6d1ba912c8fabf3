/*
 * Declares callback signatures. Those marked Cdecl can be marshalled to native function pointers
 * for command, bus enumeration, image and camera-event callbacks. The unmarked ones are the forms
 * handed to user code.
 */
using System;
using System.Runtime.InteropServices;

namespace FlyCapture2Managed
{
   public delegate void AsyncCommandCallback( bool retError );

   [UnmanagedFunctionPointer( CallingConvention.Cdecl )]
   public unsafe delegate void CommandCallbackDelegate( FlyCapture2.Error* retError, void* pUserData );

   [UnmanagedFunctionPointer( CallingConvention.Cdecl )]
   public delegate void EnumCallback( IntPtr parameter, uint serialNumber );

   [UnmanagedFunctionPointer( CallingConvention.Cdecl )]
   public unsafe delegate void ImageCallbackDelegate( FlyCapture2.Image* image, void* data );

   public delegate void ImageEventCallback( ManagedImage image );

   public delegate void ManagedCameraEventCallback( ManagedEventCallbackData data );

   [UnmanagedFunctionPointer( CallingConvention.Cdecl )]
   public unsafe delegate void ManagedCameraEventCallbackDelegate( void* data );
}
