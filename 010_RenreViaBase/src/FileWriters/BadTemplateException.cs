/*
 * Serializable Exception subclass whose only constructor passes a message to the base class.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace RenreVia.Base.FileWriters
{
    [Serializable]
    public class BadTemplateException : Exception
    {
        public BadTemplateException(string message):base(message)
        {}
    }
}
