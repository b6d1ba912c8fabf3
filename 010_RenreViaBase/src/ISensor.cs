/*
 * Internal source of a single double reading.
 */
namespace RenreVia.Base
{
    internal interface ISensor
    {
        double Read();
    }
}
