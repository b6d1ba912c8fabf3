/*
 * Wraps a named filter wheel, opening a device proxy through Wheels.WheelFinder when connected and
 * disposing of it when disconnected. The proxy field holds the only connection state, and Position
 * converts between the proxy's zero-based slots and one-based positions. Configuring properties
 * temporarily drops the connection and then restores it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using RenreVia.Base.Interfaces;
using RenreVia.Base.Utilities;

namespace RenreVia.Models
{
    public class Wheel : IWheel
    {
        public override string ToString()
        {
            return Name;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disconnecting disposes of the proxy. Failures are traced and swallowed, and the
        /// disposing flag is not consulted.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            try
            {
                Connected = false;
            }
            catch (Exception ex)
            {
                Tracer.TraceException("Disposing of Wheel", ex);
            }
        }

        private IWheelProxy _proxy;

        public Wheel(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public void ShowProperties(IWin32Window parent)
        {
            // The live connection is closed first so that CreateProxy opens a separate device
            // instance for configuration, which the using block disposes of.
            bool wasConnected = false;
            if (Connected)
            {
                Connected = false;
                wasConnected = true;
            }
            using (var wheel = CreateProxy())
            {
                wheel.Configure(parent);
            }
            Connected = wasConnected;
        }

        public bool Connected
        {
            get { return _proxy != null && _proxy.Connected; }
            set
            {
                if (value && _proxy == null)
                {
                    var proxy = CreateProxy();
                    // If connecting throws, the new proxy is disposed of and _proxy stays null, so
                    // the wheel remains disconnected.
                    try
                    {
                        proxy.Connected = true;
                    }
                    catch
                    {
                        proxy.Dispose();
                        throw;
                    }
                    _proxy = proxy;
                    ConnectedChanged?.Invoke(this, EventArgs.Empty);
                }
                else if (!value && _proxy != null)
                {
                    _proxy.Connected = false;
                    _proxy.Dispose();
                    _proxy = null;
                    ConnectedChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public List<string> FilterNames
        {
            // Needs a connection; _proxy is null otherwise.
            get { return _proxy.GetFilterNames().ToList(); }
        }

        public int Position
        {
            get
            {
                // Reports slot 1 while disconnected. Connected, a proxy position of 0 is returned
                // as 1.
                if (!Connected) return 1;
                return _proxy.Position + 1;
            }
            set
            {
                if (!Connected) return;
                // Setting 3 sends 2 to the proxy. The event fires on every connected assignment,
                // even an unchanged one, and the setter does nothing while disconnected.
                _proxy.Position = value - 1;
                PositionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Name of the filter at the current position, or null when not connected.
        /// </summary>
        public string CurrentFilter => Connected ? FilterNames.ElementAtOrDefault(Position - 1) : null;

        public object AscomWheel => _proxy?.AscomWheel;

        public event EventHandler<EventArgs> ConnectedChanged;
        public event EventHandler<EventArgs> PositionChanged;

        private IWheelProxy CreateProxy()
        {
            // Reuses an open proxy instead of opening the device twice.
            if (_proxy != null) return _proxy;
            try
            {
                return Wheels.WheelFinder.OpenDevice(Name);
            }
            catch (Exception ex)
            {
                Tracer.TraceException("Creating filter wheel " + Name, ex);
                // The bare throw rethrows the failure with its original stack after tracing.
                throw;
            }
        }
    }
}
