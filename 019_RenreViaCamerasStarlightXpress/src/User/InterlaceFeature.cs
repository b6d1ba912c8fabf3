/*
 * Presents the camera's InterpolationMode as an enum feature whose values are the enum member
 * names; Value reads and writes the camera directly and keeps no copy of its own.
 */
using System;
using System.Collections.Generic;
using RenreVia.Base;
using RenreVia.Base.Features;
using RenreVia.Base.PropertyControls;
using RenreVia.Cameras.StarlightXpress;

namespace RenreVia.Cameras.User
{
    /// <summary>
    /// How an interlaced camera reads its two fields (see InterpolationMode).
    /// </summary>
    internal class InterlaceFeature : FeatureBase, IEnumFeature
    {
        private readonly SXCamera _camera;

        public InterlaceFeature(SXCamera camera) : base(ControlNames.InterlaceHandling)
        {
            _camera = camera;
        }

        public string Value
        {
            get => _camera.InterpolationMode.ToString();
            // Enum.Parse is case-sensitive here and throws ArgumentException for a name it cannot
            // match, leaving the camera unchanged; a numeric string such as "1" also parses.
            set => _camera.InterpolationMode = (InterpolationMode) Enum.Parse(typeof(InterpolationMode), value);
        }

        public IEnumerable<string> GetAvailableValues()
        {
            return Enum.GetNames(typeof(InterpolationMode));
        }
    }
}
