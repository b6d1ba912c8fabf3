namespace RenreVia.Base.PropertyControls
{
    /// <summary>
    /// Floating-point feature.
    /// </summary>
    public interface IDoubleFeature : IValueFeature<double>
    {
    }
}
