/*
 * Performs ST4 pulse guiding through the SDK Camera: a host guide direction is mapped onto the
 * SDK's enum, the pulse is switched on, held for a sleep and then switched off.
 */
using System;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;
using AlvaRa.ASISDK;
using AlvaRa.ASISDK.ObjectModel;

namespace RenreVia.Cameras.ASI
{
    internal sealed class ASIST4Control : ST4ControlBase
    {
        private readonly Camera _camera;
        public ASIST4Control(Camera camera)
        {
            _camera = camera;
        }

        /// <summary>
        /// Support comes from the camera itself, while Enabled below is unconditionally true.
        /// </summary>
        public override bool Available
        {
            get { return _camera.HasST4; }
        }

        public override bool Enabled
        {
            get { return true; }
        }

        public override void GuideOn(GuideDirection direction, int duration)
        {
            // Blocks the calling thread for duration milliseconds between on and off, and switches
            // off the same converted direction; an unmapped direction throws before any pulse
            // starts.
            _camera.PulseGuideOn(ConvertDirection(direction));
            System.Threading.Thread.Sleep(duration);
            _camera.PulseGuideOff(ConvertDirection(direction));
        }

        private static ASICameraDll.GuideDirections ConvertDirection(GuideDirection guideDirection)
        {
            switch (guideDirection)
            {
                case GuideDirection.North:
                    return ASICameraDll.GuideDirections.guideNorth;
                case GuideDirection.East:
                    return ASICameraDll.GuideDirections.guideEast;
                case GuideDirection.South:
                    return ASICameraDll.GuideDirections.guideSouth;
                case GuideDirection.West:
                    return ASICameraDll.GuideDirections.guideWest;
                default:
                    throw new ArgumentOutOfRangeException("guideDirection", guideDirection, null);
            }
        }

        public override void GuideOff()
        {
            // All four directions are switched off, so a caller can stop guiding without knowing
            // which pulse is active.
            _camera.PulseGuideOff(ASICameraDll.GuideDirections.guideSouth);
            _camera.PulseGuideOff(ASICameraDll.GuideDirections.guideNorth);
            _camera.PulseGuideOff(ASICameraDll.GuideDirections.guideEast);
            _camera.PulseGuideOff(ASICameraDll.GuideDirections.guideWest);
        }
    }
}
