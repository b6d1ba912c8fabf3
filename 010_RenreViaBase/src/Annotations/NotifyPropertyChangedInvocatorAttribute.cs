using System;

namespace RenreVia.Base.Annotations
{
    /// <summary>
    /// Marks the method that raises PropertyChanged, optionally naming the parameter that carries
    /// the property name (a code-analysis hint with no effect at run time).
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
    {
        public NotifyPropertyChangedInvocatorAttribute()
        {
        }

        public NotifyPropertyChangedInvocatorAttribute(string parameterName)
        {
            ParameterName = parameterName;
        }

        public string ParameterName { get; }
    }
}
