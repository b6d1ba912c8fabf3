/*
 * Contravariant in input and covariant in output, so parsers substitute across related types.
 */
namespace RenreVia.Base
{
    public interface IParseResult<in TIn, out TOut>
    {
        TOut Parse(TIn inData);
    }
}
