namespace RenreVia.Base.PropertyControls
{
    /// <summary>
    /// A single camera (or software) setting that a property control reads and writes. The flags
    /// say whether the setting exists and how it may be used right now.
    /// </summary>
    public interface IFeatureBase
    {
        PropertyName Name { get; }
        string Id { get; }
        bool IsImplemented { get; }
        bool IsAvailable { get; }
        bool IsReadable { get; }
        bool IsWritable { get; }

        /// <summary>
        /// Pushes the current value to the device again, for example after reconnecting.
        /// </summary>
        void ApplyValue();
    }
}
