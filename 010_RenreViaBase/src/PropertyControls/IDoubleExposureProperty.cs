namespace RenreVia.Base.PropertyControls
{
    /// <summary>
    /// Exposure control whose raw value is a decimal number.
    /// </summary>
    public interface IDoubleExposureProperty : IExposureProperty, IDoublePropertyControl
    {
    }
}
