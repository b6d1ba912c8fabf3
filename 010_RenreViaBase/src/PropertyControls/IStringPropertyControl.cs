/*
 * Declares the free-text setting that PropertyUtils saves to and restores from profiles.
 */
namespace RenreVia.Base.PropertyControls
{
    /// <summary>
    /// Free-text setting.
    /// </summary>
    public interface IStringPropertyControl : IBasePropertyControl
    {
        /// <summary>
        /// PropertyUtils saves a null Value as an empty string, so it is restored as "".
        /// </summary>
        string Value { get; set; }
    }
}
