namespace RenreVia.Base.Interfaces
{
    public enum DeviceCapability
    {
        /// <summary>
        /// Each capability is queried one at a time through ICaptureProvider.GetCapability.
        /// </summary>
        SupportsLiveMode,
        SupportsNonLiveMode,
        NeedsRestartToChangeStillMode,
        // Asked by the main program's Camera
        Pausable,
        Still,
        Transform,
        FrameProcessor,
        CanCountFrames,
        // Asked of the LX-modified webcams (022)
        CanDisableHardwareBinning,
        HasVariableBayerPattern,
        SupportsLUTs,
        CanBinARGB
    }
}
