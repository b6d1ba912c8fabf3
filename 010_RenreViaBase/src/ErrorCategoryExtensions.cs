using System;

namespace RenreVia.Base
{
    public static class ErrorCategoryExtensions
    {
        /// <summary>
        /// Stores the category as its name, the same data as the string SetCategory; returns the
        /// exception so that sub-category and device can be chained.
        /// </summary>
        public static Exception SetCategory(this Exception e, ErrorCategory category)
        {
            e.SetCategory(category.ToString());
            return e;
        }
    }
}
