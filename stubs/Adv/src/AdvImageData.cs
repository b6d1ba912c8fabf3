// Stands in for Adv (the ADV video recorder library, AdvLib), not served on NuGet: the pixel layout of a frame.

namespace Adv
{
    public enum AdvImageData
    {
        ImageData8Bit,
        ImageDataNative16Bit
    }
}
