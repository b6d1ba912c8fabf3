using System;

namespace RenreVia.Base
{
    /// <summary>
    /// Very basic EventArgs subclass that simply pases a typed value along.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class GenericEventArgs<T> : EventArgs
    {
        /// <summary>
        /// Carries one typed value with an event, so each payload does not need its own EventArgs
        /// subclass.
        /// </summary>
        public GenericEventArgs(T data)
        {
            EventData = data;
        }

        public T EventData { get; set; }
    }
}
