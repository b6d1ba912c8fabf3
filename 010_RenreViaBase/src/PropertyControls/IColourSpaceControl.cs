namespace RenreVia.Base.PropertyControls
{
    /// <summary>
    /// The colour space (pixel format) setting of a camera. Its IColourSpace members describe the
    /// colour space currently selected.
    /// </summary>
    public interface IColourSpaceControl : IDiscreteValuePropertyControl, IColourSpace
    {
        IColourSpace GetCurrentColourSpace();
    }
}
