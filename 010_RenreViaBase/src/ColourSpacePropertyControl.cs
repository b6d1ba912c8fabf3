/*
 * Offers a discrete choice among named colour spaces and answers pixel-format questions from
 * whichever one is selected. The public enumerable constructor builds an enum feature from the
 * colour space names. Every constructor path ends in the one that checks each selectable value
 * against the definitions. Each format property looks up the current selection by name on every
 * read.
 */
using System.Collections.Generic;
using System.Linq;
using RenreVia.Base.Features;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;
using RenreVia.Base.Utilities;

namespace RenreVia.Base
{
    public class ColourSpacePropertyControl : DiscreteValuePropertyControl, IColourSpaceControl
    {
        private readonly List<ColourSpace> _colourSpaces;

        public ColourSpacePropertyControl(IEnumerable<ColourSpace> colourSpaces, IPreviewControl previewControl)
            : this(colourSpaces.ToList(), previewControl)
        {
        }

        private ColourSpacePropertyControl(List<ColourSpace> colourSpaces, IPreviewControl previewControl)
            : this(new EnumFeature(ControlNames.ColourSpace,
                       colourSpaces.Select(x => x.Name)),
                    colourSpaces, previewControl)
        {
        }

        public ColourSpacePropertyControl(IEnumFeature mainFeature, List<ColourSpace> colourSpaces, IPreviewControl previewControl) 
            : base(mainFeature, previewControl, true)
        {
            Id = CommonPropertyIDs.ColourSpace;
            _colourSpaces = colourSpaces;
            // A selectable value with no matching definition stops construction, so later lookups
            // of a valid selection find a definition.
            foreach (var value in mainFeature.GetAvailableValues())
            {
                if (FindColourSpace(value) == null)
                {
                    throw new System.InvalidOperationException($"Colour space '{value}' is an option but has no definition.");
                }
                Logger.Info($"Colour space {value} is valid.");
            }
        }

        public ColourSpaceId ColourSpaceId => GetCurrentColourSpace().ColourSpaceId;

        public IColourSpace GetCurrentColourSpace()
        {
            var currentName = MainFeature.Value;
            var currentConfig = FindColourSpace(currentName);

            if (currentConfig != null) return currentConfig;
            
            throw new System.InvalidOperationException("Invalid colour space selected : " + currentName);
        }

        private ColourSpace FindColourSpace(string currentName)
        {
            // Matches by exact name; with duplicate names the first definition wins, and an
            // unknown name gives null.
            return _colourSpaces.FirstOrDefault(cs => cs.Name == currentName);
        }

        public IColourSpace GetColourSpaceFor(string value)
        {
            // Unlike GetCurrentColourSpace, this returns null instead of throwing when no
            // definition has that name.
            return FindColourSpace(value);
        }

        /// <summary>
        /// For example, 2 bytes per element and 3 planes give 6 bytes per pixel.
        /// </summary>
        public int BytesPerPixel => GetCurrentColourSpace().BytesPerPixelElement * GetCurrentColourSpace().ColorPlanes;
        public int BytesPerPixelElement => GetCurrentColourSpace().BytesPerPixelElement;
        public int ColorPlanes => GetCurrentColourSpace().ColorPlanes;
        public bool IsPacked => GetCurrentColourSpace().IsPacked;
        public int BitDepth => GetCurrentColourSpace().BitDepth;
        public int EffectiveBitDepth => GetCurrentColourSpace().EffectiveBitDepth;
        public override bool StopPreviewWhenChanging => true;
        public string ColourSpaceName => GetCurrentColourSpace().ColourSpaceName;
    }
}
