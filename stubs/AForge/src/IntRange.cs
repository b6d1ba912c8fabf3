// Stands in for AForge.IntRange (AForge.dll): an inclusive range of integers.
namespace AForge
{
    public struct IntRange
    {
        public IntRange(int min, int max)
        {
            Min = min;
            Max = max;
        }

        public int Min { get; set; }
        public int Max { get; set; }
        public int Length => Max - Min;

        public bool IsInside(int x) => x >= Min && x <= Max;
    }
}
