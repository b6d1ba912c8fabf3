namespace LorneLor
{
    /// <summary>
    /// Pixel clock dividers of the native SDK; the same codes as LorneLor.ENUM_FRAME_SPEED.
    /// </summary>
    public enum BRIROBEX_FRAME_SPEED
    {
        FRAME_SPEED_LOW = 0,
        FRAME_SPEED_NORMAL = 1,
        FRAME_SPEED_HIGH = 2,
        FRAME_SPEED_TEST = 5
    }
}
