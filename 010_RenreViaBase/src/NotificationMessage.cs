using System;

namespace RenreVia.Base
{
    /// <summary>
    /// A message for the notification strip of the main window. MessageText may hold "%REMAIN%",
    /// which the strip replaces with the time left before the message closes by itself.
    /// </summary>
    public class NotificationMessage
    {
        /// <summary>
        /// Messages without an explicit time stay up for this many seconds.
        /// </summary>
        public const int DefaultVisibleSeconds = 10;

        public NotificationMessage(string messageText, NotificationStatus status = NotificationStatus.OK,
            bool showCloseBox = true, int visibleForSeconds = DefaultVisibleSeconds, Action closedCallback = null,
            NotificationButton button1 = null, NotificationButton button2 = null)
        {
            MessageText = messageText ?? "";
            Status = status;
            ShowCloseBox = showCloseBox;
            VisibleFor = TimeSpan.FromSeconds(visibleForSeconds);
            ClosedCallback = closedCallback ?? (() => { });
            Button1 = button1;
            Button2 = button2;
        }

        public string MessageText { get; }

        public NotificationStatus Status { get; }

        public bool ShowCloseBox { get; }

        /// <summary>
        /// How long the message stays up before it closes by itself
        /// </summary>
        public TimeSpan VisibleFor { get; }

        /// <summary>
        /// Called when the message closes (by time or by the close box); never null
        /// </summary>
        public Action ClosedCallback { get; }

        public NotificationButton Button1 { get; set; }

        public NotificationButton Button2 { get; set; }

        public override string ToString() => $"{Status}: {MessageText}";
    }
}
