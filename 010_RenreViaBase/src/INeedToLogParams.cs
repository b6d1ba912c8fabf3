namespace RenreVia.Base
{
    /// <summary>
    /// Designed to be implemented by objects that make calls to an
    /// ILogStream and need to only do so when an InstanceTracker
    /// has an actual LogStream attached. This ensures that any expensive
    /// calculations of what to log do not get made when nothing is
    /// going to be logged anyway.
    /// </summary>
    interface INeedToLogParams
    {
        /// <summary>
        /// This is read before any costly log data is built, and it has a setter so the tracker can
        /// change it later.
        /// </summary>
        bool ShouldLog { get; set; }
    }
}
