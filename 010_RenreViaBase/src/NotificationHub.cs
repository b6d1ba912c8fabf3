using System;
using RenreVia.Base.Utilities;

namespace RenreVia.Base
{
    /// <summary>
    /// Lets code with no link to the main window post a notification. The window subscribes to
    /// NotificationSent and shows each message; with no subscriber the text only goes to the log.
    /// </summary>
    public static class NotificationHub
    {
        public static event EventHandler<NotificationEventArgs> NotificationSent;

        public static void SendNotification(NotificationMessage message)
        {
            if (message == null) throw new ArgumentNullException(nameof(message));
            Logger.Info("Notification : " + message);
            NotificationSent?.Invoke(null, new NotificationEventArgs(message));
        }

        /// <summary>
        /// Builds the message from its parts and sends it (the name keeps its callers' spelling)
        /// </summary>
        public static void SendNotificiation(string messageText, NotificationStatus status, bool showCloseBox,
            int visibleForSeconds, Action closedCallback, NotificationButton button1, NotificationButton button2)
        {
            SendNotification(new NotificationMessage(messageText, status, showCloseBox, visibleForSeconds,
                closedCallback, button1, button2));
        }
    }
}
