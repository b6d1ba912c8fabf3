/*
 * Holds a settable logging flag that is on until cleared.
 */
namespace RenreVia.Base
{
    internal class NeedToLogParameters : INeedToLogParams
    {
        public bool ShouldLog { get; set; } = true;
    }
}
