/*
 * An immutable record of one template substitution: its start position, the number of characters
 * it covers, the parameter name and an optional format.
 */
namespace RenreVia.Base.FileWriters
{
    public class SubstitutionPoint
    {
        public int Start { get; }
        public int Length { get; }
        public string Name { get; }
        public string Format { get; }

        public SubstitutionPoint(int start, int length, string name, string format = null)
        {
            Start = start;
            Length = length;
            Name = name;
            Format = format;
        }
    }
}
