/*
 * Drives ST4 guide pulses through the camera. It is available only when the camera model reports
 * the ST4 flag.
 */
using System;
using PInvoke.Pelrolia;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Cameras.Pelrolia
{
    internal class PelroliaST4Control : ST4ControlBase
    {
        private readonly PelroliaCam _camera;

        public PelroliaST4Control(PelroliaCam camera)
        {
            _camera = camera;
        }

        /// <summary>
        /// Re-read from the model flags on each access.
        /// </summary>
        public override bool Available => (_camera.Id.model.flag & PelroliaCam.eFLAG.FLAG_ST4) != 0;
        public override bool Enabled => true;

        public override void GuideOn(GuideDirection direction, int duration)
        {
            _camera.PulseGuide(ConvertDirection(direction), (uint) duration);
        }

        private static uint ConvertDirection(GuideDirection direction)
        {
            // The camera codes do not follow the enum's case order: South maps to 1 and East to 2.
            // Any other direction throws.
            switch (direction)
            {
                case GuideDirection.North:
                    return 0;
                case GuideDirection.East:
                    return 2;
                case GuideDirection.South:
                    return 1;
                case GuideDirection.West:
                    return 3;
                default:
                    throw new ArgumentOutOfRangeException(nameof(direction), direction, null);
            }
        }

        public override void GuideOff()
        {
            // Stopping reuses PulseGuide with direction 0 and a duration of 1 rather than a
            // separate stop call.
            _camera.PulseGuide(0, 1);
        }
    }
}
