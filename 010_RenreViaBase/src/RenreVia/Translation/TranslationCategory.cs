namespace RenreVia.Translation
{
    /// <summary>
    /// Where a translated text is used
    /// </summary>
    public enum TranslationCategory
    {
        /// <summary>
        /// Names of camera controls and of their categories
        /// </summary>
        Controls
    }
}
