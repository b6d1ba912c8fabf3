namespace RenreVia.Base.PropertyControls
{
    public interface IDoublePropertyControl : IValuePropertyControlT<double>
    {
        /// <summary>
        /// When true, a UI maps this value on a log scale rather than a linear one.
        /// </summary>
        bool Logarithmic { get; }

        double DisplayScaling { get; }
    }
}
