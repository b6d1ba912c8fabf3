/*
 * Adapts a QHY camera's ST4 guide port to the ST4 control base. Availability comes from the
 * camera's ST4 port control, and each guide pulse goes through the camera's ControlGuide call
 * after the direction is turned into a numeric code.
 */
using static RenreVia.Cameras.QHY.QHYSDK;
using RenreVia.Base.PropertyControls;
using System;
using RenreVia.Base.Interfaces;

namespace RenreVia.Cameras.QHY
{
    class QHYST4Control : ST4ControlBase
    {
        private readonly Camera _camera;

        public QHYST4Control(Camera camera)
        {
            _camera = camera;
        }

        public override bool Available => _camera.IsControlAvailable(CONTROL_ID.CONTROL_ST4PORT);

        public override bool Enabled => true;

        public override void GuideOn(GuideDirection direction, int duration)
        {
            // The duration is narrowed to ushort, so only values from 0 to 65535 pass through
            // unchanged.
            _camera.ControlGuide(ConvertDirection(direction), (ushort) duration);
        }

        private uint ConvertDirection(GuideDirection direction)
        {
            switch (direction)
            {
                case GuideDirection.South:
                    return 2;
                case GuideDirection.East:
                    return 0;
                case GuideDirection.West:
                    return 3;
                case GuideDirection.North:
                    return 1;
                default:
                    // Any direction besides the four listed throws before the camera is called.
                    throw new ArgumentOutOfRangeException(nameof(direction), direction, null);
            }
        }

        public override void GuideOff()
        {
            _camera.ControlGuide(0, 1);
        }
    }
}
