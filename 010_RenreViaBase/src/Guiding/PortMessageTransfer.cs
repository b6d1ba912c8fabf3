/*
 * Sends line-based text requests over a TCP socket and reads replies and event notifications on
 * the same connection. Connect starts an asynchronous read loop. In it, Callback decodes incoming
 * bytes, splits them into lines, and hands each line to a waiting SendMessage or to
 * NotificationReceived. SendMessage and Callback pass a reply across threads through _reply,
 * _expectReply and _lateReplies, guarded by _replyLock. A remote close or a read error raises
 * ConnectionLost.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using RenreVia.Base.Utilities;

namespace RenreVia.Base.Guiding
{
    public sealed class PortMessageTransfer : InfiniteLifetimeMarshalByRefObject, IMessageTransfer, IDisposable
    {
        public event EventHandler<EventArgs> ConnectionLost;

        private readonly string _hostname;
        private readonly int _portNum;
        private Socket _socket;
        private bool _expectReply;

        private string _reply;
        /// <summary>
        /// Replies still due for requests that timed out; replies come in request order, so these
        /// are the next ones to arrive.
        /// </summary>
        private int _lateReplies;
        private readonly object _replyLock = new object();
        /// <summary>
        /// Reused for every read, so only one receive may be outstanding at a time.
        /// </summary>
        private readonly byte[] _buffer = new byte[8192];
        /// <summary>
        /// A stateful decoder keeps a UTF-8 sequence that is split across two reads intact.
        /// </summary>
        private readonly Decoder _decoder = Encoding.UTF8.GetDecoder();
        /// <summary>
        /// Text after the last line break, kept until the rest of its line arrives.
        /// </summary>
        private readonly StringBuilder _pending = new StringBuilder();

        public PortMessageTransfer(string hostname, int portNum)
        {
            _hostname = hostname;
            _portNum = portNum;
        }

        public void Dispose()
        {
            _socket?.Close();
            _socket?.Dispose();
            _socket = null;
        }

        /// <summary>
        /// Runs on an I/O thread; after Disconnect the socket is null and the loop simply ends
        /// here.
        /// </summary>
        private void Callback(IAsyncResult ar)
        {
            if (_socket == null || !_socket.Connected) return;
            try
            {
                var bytesReceived = _socket.EndReceive(ar);
                if (bytesReceived > 0)
                {
                    // Each read is decoded statefully and appended to the pending text; only
                    // complete lines are handled, and a trailing partial line waits for more data.
                    var chars = new char[_decoder.GetCharCount(_buffer, 0, bytesReceived)];
                    _decoder.GetChars(_buffer, 0, bytesReceived, chars, 0);
                    _pending.Append(chars);
                    var text = _pending.ToString();
                    // E.g. pending "abc\r\nde" gives lastBreak 4, handles "abc" and keeps "de".
                    // With no break, lastBreak is -1, so all text stays pending and no line is
                    // handled. RemoveEmptyEntries drops the empty piece between "\r" and "\n".
                    var lastBreak = text.LastIndexOfAny(new[] {'\r', '\n'});
                    _pending.Clear();
                    _pending.Append(text.Substring(lastBreak + 1));
                    var strings = text.Substring(0, lastBreak + 1)
                        .Split(new[] {'\r', '\n'}, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var thisString in strings)
                    {
                        // A line counts as a notification only if it contains the text "Event": ;
                        // every other line is treated as a reply.
                        if (!thisString.Contains("\"Event\":"))
                        {
                            lock (_replyLock)
                            {
                                // A reply to a request that already timed out is dropped.
                                if (_lateReplies > 0)
                                    _lateReplies--;
                                else if (_expectReply)
                                {
                                    _reply = thisString;
                                    _expectReply = false;
                                }
                            }
                        }
                        else
                        {
                            OnNotificationReceived(new GenericEventArgs<string>(thisString));
                        }
                    }
                }
                else
                {
                    // A zero-byte read means the remote side closed. _expectConnected makes
                    // ConnectionLost fire once, and not at all after a local Disconnect.
                    if (_expectConnected)
                    {
                        _expectConnected = false;
                        OnConnectionLost();
                    }
                    return;
                }
                // Re-arms the receive so the read loop carries on; every read that returned data
                // must reach this or notifications stop.
                Receive();
            }
            catch (Exception x)
            {
                // Any exception during the read tears the connection down and raises
                // ConnectionLost.
                Logger.Warn(x, "Lost connection to connect to PHD guiding", showMsgBox: true);
                Disconnect();
                OnConnectionLost();
            }
        }

        public bool Connect()
        {
            try
            {
                // Only IPv4 addresses are used. First throws when the host has none, which lands
                // in the catch and returns false.
                var ipAddress = Dns.GetHostEntry(_hostname).AddressList
                    .First(x => x.AddressFamily == AddressFamily.InterNetwork);
                var ipEndPoint = new IPEndPoint(ipAddress, _portNum);
                _socket = new Socket(ipAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                _socket.Connect(ipEndPoint);
                _expectConnected = true;
                // Leftover text, decoder state and the late-reply count from an earlier connection
                // are cleared before the first read starts.
                _pending.Clear();
                _decoder.Reset();
                _lateReplies = 0;
                Receive();
                Connected = true;
                return true;
            }
            catch (Exception x)
            {
                Logger.Warn(x, "Failed to connect to PHD guiding", showMsgBox: true);
                Connected = false;
			}

            return false;

		}

        public bool Connected { get; set; }

        public bool Disconnect()
        {
            // Cleared first so the zero-byte read after the close does not raise ConnectionLost.
            // Close(1000) allows up to a second for queued data to go out. Always returns true,
            // even when closing throws.
            _expectConnected = false;
            try
            {
                _socket?.Close(1000);
                _socket?.Dispose();
            }
            catch (Exception x)
            {
                Logger.Warn(x, "Closing socket", showMsgBox: true);
            }

            _socket = null;
            Connected = false;
            return true;
        }

        private void Receive()
        {
            _socket.BeginReceive(_buffer, 0, _buffer.Length, SocketFlags.None, Callback, null);
        }

        /// <summary>
        /// Requires a connected socket, otherwise _socket is null and Send throws. Only one request
        /// may be in flight, since there is a single reply slot. The message is ended with CRLF,
        /// and the call polls up to timeoutMs (2000 by default), returning null on timeout.
        /// </summary>
        public string SendMessage(string message, int timeoutMs = 2000)
        {
            _reply = null;
            _expectReply = true;
            _socket.Send(Encoding.UTF8.GetBytes(message + "\r\n"));
            if (!SpinWait.SpinUntil(() => _reply != null, timeoutMs))
            {
                // The reply is checked again under the lock, since it can arrive between the end
                // of the spin and the lock being taken; it is then returned as normal.
                lock (_replyLock)
                {
                    // On timeout the reply still due is counted, so when it comes late it is not
                    // taken as the answer to the next request.
                    if (_reply == null)
                    {
                        _expectReply = false;
                        _lateReplies++;
                        return null;
                    }
                }
            }

            return _reply;
        }

        public event EventHandler<GenericEventArgs<string>> NotificationReceived;
        /// <summary>
        /// True from a successful Connect until a remote close is seen or Disconnect is called;
        /// gates the ConnectionLost raised on a zero-byte read.
        /// </summary>
        private bool _expectConnected;


        private void OnNotificationReceived(GenericEventArgs<string> e)
        {
            NotificationReceived?.Invoke(this, e);
        }

        private void OnConnectionLost()
        {
            ConnectionLost?.Invoke(this, EventArgs.Empty);
        }
    }
}
