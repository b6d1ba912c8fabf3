using System;
using System.Collections.Generic;
using RenreVia.Base;
using RenreVia.Base.Features;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Cameras.ASCOM
{
    /// <summary>
    /// The one colour space an ASCOM driver delivers, as its settings stand: read when made and
    /// again on Refresh (after the driver's setup dialog). It cannot be chosen here.
    /// </summary>
    internal class AscomColourSpaceFeature : FeatureBase, IEnumFeature
    {
        private readonly Func<ColourSpace> _getColourSpace;

        public AscomColourSpaceFeature(Func<ColourSpace> getColourSpace) : base(ControlNames.ColourSpace)
        {
            _getColourSpace = getColourSpace;
            Current = getColourSpace();
            IsWritable = false;
        }

        public ColourSpace Current { get; private set; }

        public string Value
        {
            get => Current.Name;
            set
            {
                if (value != Current.Name)
                    throw new InvalidOperationException("The colour space is set in the ASCOM driver's settings.");
            }
        }

        public IEnumerable<string> GetAvailableValues() => new[] {Current.Name};

        public override void Refresh()
        {
            Current = _getColourSpace();
        }
    }
}
