/*
 * Message channel for guiding: send a string and wait, by default up to 5000 ms, for the reply,
 * with notification and connection-lost events.
 */
using System;
namespace RenreVia.Base.Guiding
{
    public interface IMessageTransfer : IDisposable
    {
        bool Connect();
        string SendMessage(string message, int timeoutMs=5000);
        event EventHandler<GenericEventArgs<string>> NotificationReceived;
        event EventHandler<EventArgs> ConnectionLost;
        bool Connected { get; }
        bool Disconnect();
    }
}
