/*
 * A pass-through parser whose output is exactly its input.
 */
namespace RenreVia.Base
{
    internal class NullParser<T> : IParseResult<T,T>
    {
        public T Parse(T inData)
        {
            return inData;
        }
    }
}
