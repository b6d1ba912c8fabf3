/*
 * A feature whose availability comes from a delegate supplied by the subclass.
 */
namespace RenreVia.Cameras.Pelrolia
{
    using RenreVia.Base.Features;
    using System;

    internal abstract class CondionallyAvailablyFeature : FeatureBase
    {
        private readonly Func<bool> _isAvailable;

        protected CondionallyAvailablyFeature(string name, Func<bool> isAvailable) : base(name)
        {
            _isAvailable = isAvailable;
        }

        public override void Refresh()
        {
            // The delegate runs on every refresh, so availability is recomputed each time.
            this.IsAvailable = _isAvailable.Invoke();
        }
    }
}
