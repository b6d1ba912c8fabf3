namespace LorneLor
{
    /// <summary>
    /// Bits per pixel sent by the camera; the same codes as LorneLor.ENUM_DATA_WIDTH.
    /// </summary>
    public enum BRIROBEX_DATA_WIDTH
    {
        DATA_WIDTH_8 = 0,
        DATA_WIDTH_12 = 1
    }
}
