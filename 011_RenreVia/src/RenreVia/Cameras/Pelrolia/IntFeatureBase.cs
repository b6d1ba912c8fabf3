/*
 * Shared base for integer camera features. Subclasses supply Value and ApplyValue and fill Minimum
 * and Maximum from a camera range through Initialize, while Step stays 1.
 */
using System;
using PInvoke.Pelrolia;
using RenreVia.Base.Features;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Cameras.Pelrolia
{
    internal abstract class IntFeatureBase : ConditionallyAvailableFeature, IIntFeature
    {
        public abstract long Value { get; set; }
        public abstract override void ApplyValue();

        protected IntFeatureBase(PropertyName name, Func<bool> isAvailable) : base(name, isAvailable)
        {
            
        }

        /// <summary>
        /// Copies only Min and Max; the range's remaining field is not used here.
        /// </summary>
        protected void Initialize(PelroliaCam.Range range)
        {
            Minimum = range.Min;
            Maximum = range.Max;
        }

        public long Minimum { get; set; }
        public long Maximum { get; set; }

        public long Step => 1;
    }

}
