/*
 * Whether a buffer comes from a pool; Pooled is the zero default.
 */
namespace RenreVia.Base.Memory
{
    public enum BufferAllocationType
    {
        Pooled,
        Unpooled
    }
}
