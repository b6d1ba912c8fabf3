/*
 * Wraps the two user32 device-notification calls so that a missing library or entry point becomes
 * an ordinary failure value instead of an exception. Callers use the public wrappers; the private
 * externs are reached only through them.
 */
using System;
using System.Runtime.InteropServices;

namespace RenreVia.Base
{
    /// <summary>
    /// Device-change registration for the main window (user32). Where user32 is absent (Mono on
    /// Linux) registration answers IntPtr.Zero, which callers already treat as "not registered",
    /// and unregistering does nothing.
    /// </summary>
    public static partial class NativeMethods
    {
        /// <summary>
        /// The W entry point is the Unicode variant; SetLastError lets a caller read
        /// Marshal.GetLastWin32Error after a zero handle.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "RegisterDeviceNotificationW", SetLastError = true)]
        private static extern IntPtr RegisterDeviceNotificationNative(IntPtr hRecipient,
            DEV_BROADCAST_DEVICEINTERFACE notificationFilter, int flags);

        [DllImport("user32.dll", EntryPoint = "UnregisterDeviceNotification", SetLastError = true)]
        private static extern bool UnregisterDeviceNotificationNative(IntPtr handle);

        public static IntPtr RegisterDeviceNotification(IntPtr hRecipient,
            DEV_BROADCAST_DEVICEINTERFACE notificationFilter, int flags)
        {
            // These exceptions are raised by the call itself when the runtime binds the import;
            // any other exception passes through to the caller.
            try
            {
                return RegisterDeviceNotificationNative(hRecipient, notificationFilter, flags);
            }
            catch (DllNotFoundException)
            {
                return IntPtr.Zero;
            }
            catch (EntryPointNotFoundException)
            {
                return IntPtr.Zero;
            }
        }

        public static bool UnregisterDeviceNotification(IntPtr handle)
        {
            try
            {
                return UnregisterDeviceNotificationNative(handle);
            }
            catch (DllNotFoundException)
            {
                // False here looks the same as a native failure, so a caller cannot tell an absent
                // library from a rejected handle.
                return false;
            }
            catch (EntryPointNotFoundException)
            {
                return false;
            }
        }
    }
}
