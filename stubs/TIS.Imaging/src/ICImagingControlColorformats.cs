// Stands in for TIS.Imaging.ICImagingControlColorformats: the sink's memory formats.
namespace TIS.Imaging
{
    public enum ICImagingControlColorformats
    {
        ICY800,
        ICY16,
        ICRGB24,
        ICRGB32,
    }
}
