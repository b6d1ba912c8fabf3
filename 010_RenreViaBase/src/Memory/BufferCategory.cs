namespace RenreVia.Base.Memory
{
    public enum BufferCategory
    {
        /// <summary>
        /// Pooled and Unpooled have the same names and values (0 and 1) as in BufferAllocationType.
        /// </summary>
        Pooled,
        Unpooled,
        External,
        Bitmap,
        Managed,
        Unknown,
        // Frame data comes from the pool; everything else is unpooled.
        FrameData = Pooled,
        Other = Unpooled
    }
}
