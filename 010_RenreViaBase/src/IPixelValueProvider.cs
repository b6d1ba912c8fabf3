/*
 * Returns the PixelValue at integer coordinates x, y.
 */
namespace RenreVia.Base
{
    public interface IPixelValueProvider
    {
        PixelValue GetPixelValue(int x, int y);
    }
}
