namespace LorneLor
{
    /// <summary>
    /// Readout modes of the native SDK; the same codes as LorneLor.ENUM_RESOLUTION.
    /// </summary>
    public enum BRIROBEX_RESOLUTION
    {
        RESOLUTION_FULL = 0,
        RESOLUTION_ROI = 1,
        RESOLUTION_BIN = 2
    }
}
