// Stands in for TIS.Imaging.VCDInterface: the base of the typed views of a VCD property element.
namespace TIS.Imaging
{
    public abstract class VCDInterface
    {
        public bool Available { get; set; } = true;
        public bool ReadOnly { get; set; }

        protected void CheckWritable()
        {
            if (!Available || ReadOnly)
                throw new System.InvalidOperationException("The property cannot be written.");
        }
    }
}
