/*
 * Simulates guide-port pulses by keeping running millisecond totals for north-south and east-west,
 * with north and east counted as positive. GuideOn adds the full requested duration at once and
 * remembers the pulse. GuideOff, if called before that pulse would have ended, takes back the
 * unused part. The port always reports itself as available and enabled.
 */
using System;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Cameras.Fake
{
    internal class FakeST4 : ST4ControlBase
    {
        public int GuideNSAmount { get; private set; }

        public int GuideEWAmount { get; private set; }

        private DateTime _timeOn;
        private DateTime _timeOff;
        private GuideDirection _direction;

        public override bool Available => true;

        public override bool Enabled => true;

        public override void GuideOn(GuideDirection direction, int duration)
        {
            _timeOn = DateTime.UtcNow;
            // The end time is kept so that GuideOff can work out how much of the pulse went
            // unused.
            _timeOff = _timeOn + TimeSpan.FromMilliseconds(duration);
            _direction = direction;
            switch (direction)
            {
                case GuideDirection.North:
                    GuideNSAmount += duration;
                    break;
                case GuideDirection.East:
                    GuideEWAmount += duration;
                    break;
                case GuideDirection.South:
                    GuideNSAmount -= duration;
                    break;
                case GuideDirection.West:
                    GuideEWAmount -= duration;
                    break;
                case GuideDirection.None:
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(direction), direction, null);
            }
        }

        public override void GuideOff()
        {
            // For example, guiding North for 1000 ms and calling GuideOff after 400 ms leaves 600
            // ms remaining, so elapsed is -600 and GuideNSAmount nets 400. A call after the end
            // time changes nothing.
            if (DateTime.UtcNow < _timeOff)
            {
                int elapsed = -1 * (int)(_timeOff - DateTime.UtcNow).TotalMilliseconds;
                switch (_direction)
                {
                    case GuideDirection.North:
                        GuideNSAmount += elapsed;
                        break;
                    case GuideDirection.East:
                        GuideEWAmount += elapsed;
                        break;
                    case GuideDirection.South:
                        GuideNSAmount -= elapsed;
                        break;
                    case GuideDirection.West:
                        GuideEWAmount -= elapsed;
                        break;
                    case GuideDirection.None:
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("_direction", _direction, null);
                }
            }
        }
    }
}
