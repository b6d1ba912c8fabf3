namespace LorneLor
{
    /// <summary>
    /// UART speed codes of the native SDK; the same codes as LorneLor.ENUM_BAUD_RATE.
    /// </summary>
    public enum BRIROBEX_BAUD_RATE
    {
        BAUD_RATE_9600 = 0,
        BAUD_RATE_19200 = 1,
        BAUD_RATE_38400 = 2,
        BAUD_RATE_57600 = 3,
        BAUD_RATE_115200 = 4
    }
}
