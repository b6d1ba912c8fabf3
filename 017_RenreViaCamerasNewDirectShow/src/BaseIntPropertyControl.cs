/*
 * Specializes the generic property control for int values. Text is parsed with the ParseInt
 * extension, and any two unequal ints count as a change, so there is no tolerance.
 */
using static RenreVia.Base.ExtensionMethods;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Cameras.NewDirectShow
{
    public abstract class BaseIntPropertyControl : BasePropertyControl<int>, IIntPropertyControl
    {
        public int Step { get; protected set; }

        public override int? TryParse(string text)
        {
            return text.ParseInt();
        }

        protected override bool AreSignificantlyDifferent(int left, int right)
        {
            return left.CompareTo(right) != 0;
        }
    }
}
