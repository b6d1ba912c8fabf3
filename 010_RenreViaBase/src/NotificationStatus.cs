namespace RenreVia.Base
{
    /// <summary>
    /// Values run 0, 1, 2 from OK through Warning to Error.
    /// </summary>
    public enum NotificationStatus
    {
        OK,
        Warning,
        Error,
        // Other names callers use for the same three levels
        Good = OK,
        Info = OK,
        Information = OK,
        DoubleExclamation = Error
    }
}
