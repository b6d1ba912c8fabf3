/*
 * Generic event data holding the previous and new selection for any item type.
 */
#region

using System;

#endregion

namespace RenreVia.Models
{
    public class SelectionChangedEventArgs<T> : EventArgs
    {
        public T OldSelection { get; set; }
        public T NewSelection { get; set; }
    }
}
