namespace RenreVia.Base
{
    /// <summary>
    /// Values run 0, 1, 2 from OK through Warning to Error.
    /// </summary>
    public enum NotificationStatus
    {
        OK,
        Warning,
        Error
    }
}
