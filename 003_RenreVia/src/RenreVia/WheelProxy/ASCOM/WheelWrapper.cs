/*
 * Wraps one ASCOM FilterWheel driver, created from a ProgID, behind the IWheelProxy interface.
 * Position is served from a local cache that the setter and a successful connect refresh, while
 * names, offsets and connection state are read from the driver. Errors while moving are logged and
 * shown in a message box instead of being thrown.
 */
using System;
using System.Threading;
using ASCOM.DriverAccess;
using ASCOM.Utilities;
using RenreVia.Base.Interfaces;
using RenreVia.Base.Utilities;

namespace RenreVia.WheelProxy.ASCOM
{
    class WheelWrapper : IWheelProxy, IDisposable
    {
        private FilterWheel _wheel;
        /// <summary>
        /// Holds the last requested or connect-time position, and the getter returns it without
        /// asking the driver.
        /// </summary>
        private short _position;

        internal WheelWrapper(string deviceName, string progId)
        {
            Logger.LogStart();

            DeviceName = deviceName;
            Logger.Info($"Creating ASCOM Wheel of type {progId} ('{deviceName}')");
            _wheel = new FilterWheel(progId);

            Logger.LogEnd();
        }

        public void Dispose()
        {
            // Disconnects before releasing the driver. Nulling it makes a second call do nothing.
            if (_wheel != null)
            {
                _wheel.Connected = false;
                _wheel.Dispose();
            }
            _wheel = null;
        }

        public string[] GetFilterNames()
        {
            return _wheel.Names ?? new string[0];
        }

        public int[] GetFocusOffsets()
        {
            return _wheel.FocusOffsets;
        }

        public int Position
        {
            get => _position;
            set
            {
                try
                {
                    _wheel.Position = (short)value;
                    _position = (short)value;
                    // Polls every 50 ms until the driver reports the target or 10 s pass. A
                    // timeout is not reported, and the cache already holds the new value.
                    SpinWait.SpinUntil(() =>
                    {
                        Thread.Sleep(50);
                        return _wheel.Position == value;
                    }, 10000);
                }
                catch (Exception e)
                {
                    Logger.Error(e,"Setting wheel position");
                    System.Windows.Forms.MessageBox.Show("Error from wheel : \r\n\r\n" + e.Message + "\r\n\r\n");
                }
            }
        }

        public string DeviceName { get; }
        public object AscomWheel => _wheel;
        public void Configure(System.Windows.Forms.IWin32Window parentWindow)
        {
            // Setup runs disconnected. The previous connection state is restored afterwards, and a
            // failure to reconnect is ignored.
            var prev = _wheel.Connected;
            _wheel.Connected = false;
            _wheel.SetupDialog();
            try
            {
                _wheel.Connected = prev;
            }
            catch (Exception)
            {
            }
        }

        public bool Connected
        {
            get
            {
                try
                {
                    return _wheel.Connected;
                }
                catch (Exception e)
                {
                    // This also covers a disposed wrapper, whose null driver throws on access.
                    Logger.Error(e, "Getting connected status of Filter Wheel");
                    return false;
                }
            }
            set
            {
                if (_wheel != null)
                {
                    _wheel.Connected = value;
                }
                if (value)
                {
                    // Confirms the driver actually connected, then seeds the position cache from
                    // the hardware.
                    if (!_wheel.Connected)
                    {
                        throw new System.InvalidOperationException("Wheel did not connect on request.");
                    }
                    _position = _wheel.Position;
                    
                }
            }
        }
    }
}
