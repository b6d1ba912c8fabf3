/*
 * Output file formats for captures; None (0) means no format chosen.
 */
namespace RenreVia.Base.Interfaces
{
    public enum CaptureFormat
    {
        None,
        Avi,
        Ser,
        Fits,
        Png,
        Jpeg,
        Tiff,
        Wmv,
        Adv
    }
}
