namespace RenreVia.Base.PropertyControls
{
    /// <summary>
    /// A setting holding a value that may be automatic or manual.
    /// </summary>
    public interface IValuePropertyControl : IBasePropertyControl, IAutoCapable
    {
    }
}
