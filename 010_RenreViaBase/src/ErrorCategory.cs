namespace RenreVia.Base
{
    /// <summary>
    /// Area an exception is filed under in error reports (see <see cref="ErrorCategoryExtensions"/>).
    /// </summary>
    public enum ErrorCategory
    {
        Camera
    }
}
