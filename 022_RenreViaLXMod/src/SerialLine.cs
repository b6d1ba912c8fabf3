namespace RenreVia.LXMod
{
    /// <summary>
    /// Serial control line chosen for switching the camera's long-exposure mode, or None.
    /// </summary>
    public enum SerialLine
    {
        None,

        /// <summary>
        ///     Data terminal ready
        /// </summary>
        DTR,

        /// <summary>
        ///     Request to send
        /// </summary>
        RTS
    }
}
