namespace RenreVia.Base.PropertyControls
{
    /// <summary>
    /// Exposure control whose raw value is an integer.
    /// </summary>
    public interface IIntExposureProperty : IExposureProperty, IIntPropertyControl
    {
    }
}
