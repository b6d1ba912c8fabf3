namespace RenreVia.Base.PropertyControls
{
    /// <summary>
    /// Decimal value that is shown but cannot be changed, such as a sensor temperature.
    /// </summary>
    public interface IDoubleReadOnlyPropertyControl : IBasePropertyControl
    {
        double Value { get; }
        double Minimum { get; }
        double Maximum { get; }
        string ValueText { get; }
    }
}
