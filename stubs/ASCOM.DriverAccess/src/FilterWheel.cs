// Stands in for ASCOM.DriverAccess.FilterWheel (ASCOM.DriverAccess.dll): a simulated filter wheel
// with five filters. A move takes 200 ms per slot, during which Position reads -1, as ASCOM wheels do.
using System;
using System.Diagnostics;

namespace ASCOM.DriverAccess
{
    public class FilterWheel : IDisposable
    {
        private const int MsPerSlot = 200;
        private static readonly string[] FilterNames = {"Red", "Green", "Blue", "Luminance", "H-Alpha"};
        private static readonly int[] Offsets = {0, 10, 20, 0, 35};

        private bool _connected;
        private short _position;
        private readonly Stopwatch _moveTimer = new Stopwatch();
        private int _moveMs;

        public FilterWheel(string progId)
        {
            DriverCheck.Registered("FilterWheel", progId);
        }

        public bool Connected
        {
            get => _connected;
            set => _connected = value;
        }

        public string[] Names
        {
            get
            {
                DriverCheck.Connected(_connected, nameof(Names));
                return (string[])FilterNames.Clone();
            }
        }

        public int[] FocusOffsets
        {
            get
            {
                DriverCheck.Connected(_connected, nameof(FocusOffsets));
                return (int[])Offsets.Clone();
            }
        }

        public short Position
        {
            get
            {
                DriverCheck.Connected(_connected, nameof(Position));
                return _moveTimer.IsRunning && _moveTimer.ElapsedMilliseconds < _moveMs ? (short)-1 : _position;
            }
            set
            {
                DriverCheck.Connected(_connected, nameof(Position));
                if (value < 0 || value >= FilterNames.Length)
                    throw new InvalidValueException($"Position {value} is outside 0..{FilterNames.Length - 1}");
                // The wheel turns one way only, so the move passes every slot in between.
                var slots = (value - _position + FilterNames.Length) % FilterNames.Length;
                _position = value;
                _moveMs = slots * MsPerSlot;
                _moveTimer.Restart();
            }
        }

        public void SetupDialog()
        {
            // The simulated wheel has nothing to set up.
        }

        public void Dispose()
        {
            _connected = false;
        }
    }
}
