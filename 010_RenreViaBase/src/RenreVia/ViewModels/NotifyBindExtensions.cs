/*
 * Extension shortcut to BindUI: sends the property's current value to the sink now and after each
 * change, on the UI thread; disposing stops updates.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace RenreVia.ViewModels
{
    public static class NotifyBindExtensions
    {
        public static IDisposable UpdateViewModel<T, TProp>(
            this T source,
            Expression<Func<T, TProp>> property,
            Action<TProp> sink) where T : INotifyPropertyChanged
        {
            return NotifyPropertyBinder.BindUI(source, property, sink);
        }
    }
}
