using System;

// ReSharper disable once CheckNamespace
namespace RenreVia.Base.Utilities
{
    /// <summary>
    /// Areas whose verbose logging can be switched on separately; a set of them is persisted as
    /// "Logging.VerboseTypes".
    /// </summary>
    [Flags]
    public enum VerboseType
    {
        None = 0,
        General = 1,
        Controls = 2,
        Guiding = 4
    }
}
