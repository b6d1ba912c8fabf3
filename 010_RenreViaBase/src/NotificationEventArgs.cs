using System;

namespace RenreVia.Base
{
    /// <summary>
    /// Carries a notification from a device, provider or hub to whoever shows it.
    /// </summary>
    public class NotificationEventArgs : EventArgs
    {
        public NotificationEventArgs(NotificationMessage message)
        {
            Message = message;
        }

        public NotificationMessage Message { get; }
    }
}
