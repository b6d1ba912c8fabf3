/*
 * Builds level lookup tables, as ushort for chosen output levels or as bytes.
 */
namespace RenreVia.Base.Interfaces
{
    public interface ILevelStretch
    {
        ushort[] GetLookupTable(int inputLevels, int outputLevels);
        byte[] GetLookupTable8(int inputLevels);
    }
}
