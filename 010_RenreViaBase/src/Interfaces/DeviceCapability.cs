namespace RenreVia.Base.Interfaces
{
    public enum DeviceCapability
    {
        /// <summary>
        /// Each capability is queried one at a time through ICaptureProvider.GetCapability.
        /// </summary>
        SupportsLiveMode,
        SupportsNonLiveMode,
        NeedsRestartToChangeStillMode
    }
}
