using System;

namespace RenreVia.Base.Annotations
{
    /// <summary>
    /// Marks a parameter, field, property or return value that is never null (a code-analysis
    /// hint with no effect at run time).
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property |
                    AttributeTargets.Delegate | AttributeTargets.Field | AttributeTargets.Event)]
    public sealed class NotNullAttribute : Attribute
    {
    }
}
