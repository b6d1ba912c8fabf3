namespace RenreVia.Base.PropertyControls
{
    /// <summary>
    /// The camera's exposure control: the one a camera proxy takes its exposure time from.
    /// </summary>
    public interface IExposureProperty : IExposurePropertyControl
    {
    }
}
