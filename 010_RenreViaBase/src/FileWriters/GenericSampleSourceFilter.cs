using System.Runtime.InteropServices;

namespace RenreVia.Base.FileWriters
{
    /// <summary>
    /// The generic sample push source filter served by FrameFlt.dll (created through its
    /// side-by-side manifest, see <see cref="ActivationContext"/>). Its output pin implements
    /// <see cref="IGenericSampleConfig"/>.
    /// </summary>
    [ComImport, Guid("6F7BCF72-D0C2-4449-BE0E-B12F580D056D")]
    public class GenericSampleSourceFilter
    {
    }
}
