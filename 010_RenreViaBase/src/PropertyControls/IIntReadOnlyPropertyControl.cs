namespace RenreVia.Base.PropertyControls
{
    /// <summary>
    /// Integer value that is shown but cannot be changed.
    /// </summary>
    public interface IIntReadOnlyPropertyControl : IBasePropertyControl
    {
        int Value { get; }
        int Minimum { get; }
        int Maximum { get; }
        string ValueText { get; }
    }
}
