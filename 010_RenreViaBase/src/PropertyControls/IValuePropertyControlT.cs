namespace RenreVia.Base.PropertyControls
{
    /// <summary>
    /// A numeric setting with a range. TryParse reads text typed by the user (as shown by
    /// ValueText) and returns null when it is not a valid number.
    /// </summary>
    public interface IValuePropertyControlT<T> : IValuePropertyControl where T : struct
    {
        T Minimum { get; }
        T Maximum { get; }
        T Default { get; }
        T Value { get; set; }
        string ValueText { get; }
        T? TryParse(string text);
    }
}
