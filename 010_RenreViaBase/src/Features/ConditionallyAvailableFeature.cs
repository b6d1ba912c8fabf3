/*
 * Base for features whose availability comes from a supplied predicate, evaluated once on
 * construction and again on every Refresh.
 */
using System;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Base.Features
{
    public abstract class ConditionallyAvailableFeature : FeatureBase
    {
        readonly Func<bool> _isAvailable;

        protected ConditionallyAvailableFeature(PropertyName name, Func<bool> isAvailable) : base(name)
        {
            _isAvailable = isAvailable;
            IsAvailable = isAvailable();
        }

        public override void Refresh()
        {
            IsAvailable = _isAvailable();
        }
    }
}
