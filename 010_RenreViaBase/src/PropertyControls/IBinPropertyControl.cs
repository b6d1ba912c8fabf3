namespace RenreVia.Base.PropertyControls
{
    /// <summary>
    /// The binning setting of a camera: a list of bin choices that also reports the current
    /// factors.
    /// </summary>
    public interface IBinPropertyControl : IDiscreteValuePropertyControl, IBinInformation
    {
    }
}
