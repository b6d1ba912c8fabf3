namespace RenreVia.Base
{
    /// <summary>
    /// Current status of an image provider such as a camera
    /// </summary>
    public enum ImageProviderStatus
    {
        /// <summary>
        /// The image provider has stopped 
        /// </summary>
        Stopped = 0,
        /// <summary>
        /// The image provider is in the process of starting up
        /// </summary>
        Starting = 1,
        /// <summary>
        /// The image provider is successfully providing images
        /// </summary>
        Started = 2,
        /// <summary>
        /// The image provider is stopping
        /// </summary>
        Stopping = 3,
    }
}
