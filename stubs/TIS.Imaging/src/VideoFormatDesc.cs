// Stands in for TIS.Imaging.VideoFormatDesc: a FourCC at one binning factor, with the frame sizes
// it allows.
namespace TIS.Imaging
{
    public class VideoFormatDesc
    {
        private readonly int _maxWidth;
        private readonly int _maxHeight;

        public VideoFormatDesc(string fourCC, int binning, int maxWidth, int maxHeight)
        {
            FourCC = fourCC;
            BinningFactorHorizontal = binning;
            BinningFactorVertical = binning;
            _maxWidth = maxWidth;
            _maxHeight = maxHeight;
        }

        public string FourCC { get; }
        public int BinningFactorHorizontal { get; }
        public int BinningFactorVertical { get; }
        public string Name => BinningFactorHorizontal > 1 ? $"{FourCC} [Binning {BinningFactorHorizontal}x]" : FourCC;

        public bool IsValidSize(int width, int height)
        {
            return width > 0 && height > 0
                   && width <= _maxWidth / BinningFactorHorizontal && height <= _maxHeight / BinningFactorVertical;
        }
    }
}
