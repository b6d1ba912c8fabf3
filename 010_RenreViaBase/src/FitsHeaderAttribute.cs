/*
 * Property attribute that records a FITS header keyword, upper-cased with invariant culture, plus
 * an optional comment that defaults to empty.
 */
using System;

namespace RenreVia.Base
{
    [AttributeUsage(AttributeTargets.Property)]
    class FitsHeaderAttribute : Attribute
    {
        public string HeaderName { get; }

        public string Comment { get; }

        public FitsHeaderAttribute(string headerName, string comment="")
        {
            HeaderName = headerName.ToUpperInvariant();
            Comment = comment;
        }
    }
}
