using System;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using RenreVia.Base;

namespace RenreVia.ViewModels
{
    /// <summary>
    /// Helper for starting ViewModels with an existing value, and binding data sounce to the view model
    /// </summary>
    public class NotifyPropertyBinder
    {
        /// <summary>
        /// Updates the given values with the given sources initial value, and when the source is updated
        /// </summary>
        /// <typeparam name="T">The type of the <see cref="target"/></typeparam>
        /// <typeparam name="TProp">The property of the <see cref="target"/> to bind/</typeparam>
        /// <param name="target">The object to grab values from</param>
        /// <param name="property">The property of <see cref="target"/> to read values from</param>
        /// <param name="sink">A function the marshall values to <see cref="property"/></param>
        public static IDisposable Bind<T, TProp>(
            T target,
            Expression<Func<T, TProp>> property,
            Action<TProp> sink) where T : INotifyPropertyChanged
        {
            // Both overloads return a handle whose disposal detaches the PropertyChanged handler.
            // Without it the target keeps the handler, and with it the sink, alive.
            return new NotifyPropertyHandler<T, TProp>(target, property, sink, false);
        }

        /// <summary>
        /// Updates the given value with the source + UI Thread access initial value and when the source is updated on the UI Thread
        /// </summary>
        /// <typeparam name="T">The type of the <see cref="target"/></typeparam>
        /// <typeparam name="TProp">The property of the <see cref="target"/> to bind/</typeparam>
        /// <param name="target">The object to grab values from</param>
        /// <param name="property">The property of <see cref="target"/> to read values from</param>
        /// <param name="sink">A function the marshall values to <see cref="property"/></param>
        public static IDisposable BindUI<T, TProp>(
            T target,
            Expression<Func<T, TProp>> property,
            Action<TProp> sink) where T : INotifyPropertyChanged
        {
            return new NotifyPropertyHandler<T, TProp>(target, property, sink, true);
        }

        /// <summary>
        /// Pushes the current value of one named property to the sink whenever the target raises
        /// PropertyChanged for that exact name.
        /// </summary>
        private class NotifyPropertyHandler<T, TProp> : IDisposable where T : INotifyPropertyChanged
        {
            private readonly T _target;
            private readonly Action<TProp> _sink;
            private readonly bool _uiThread;
            private readonly Func<T, TProp> _reader;
            private readonly string _propName;

            public NotifyPropertyHandler(
                T target,
                Expression<Func<T, TProp>> property,
                Action<TProp> sink,
                bool uiThread)
            {
                _target = target;
                _sink = sink;
                _uiThread = uiThread;
                // The name is taken from the expression once, so a rename of the property in code
                // is picked up without a string to update.
                _propName = GetPropertyInfo(property).Name;
                // The handler is attached before the reader is compiled. An event raised in
                // between would call SendUpdate with a null reader.
                target.PropertyChanged += TargetOnPropertyChanged;
                _reader = property.Compile();
                SendUpdate();
            }

            private PropertyInfo GetPropertyInfo<TSource, TProperty>(Expression<Func<TSource, TProperty>> propertyLambda)
            {
                // Only a bare member access such as x => x.Name is accepted. A method call or
                // nested expression throws here.
                if (!(propertyLambda.Body is MemberExpression member))
                    throw new ArgumentException(
                        $"Expression '{propertyLambda}' refers to a method, not a property.");

                if (!(member.Member is PropertyInfo propInfo))
                    throw new ArgumentException(
                        $"Expression '{propertyLambda}' refers to a field, not a property.");

                var type = typeof(TSource);
                // This rejects a property whose reflected type is neither TSource nor a base of
                // it.
                if (type != propInfo.ReflectedType && !type.IsSubclassOf(propInfo.ReflectedType))
                    throw new ArgumentException(
                        $"Expression '{propertyLambda}' refers to a property that is not from type {type}.");

                return propInfo;
            }

            private void TargetOnPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                // An event with a null or empty PropertyName, meaning that all properties changed,
                // does not match and sends nothing.
                if (e.PropertyName == _propName)
                {
                    SendUpdate();
                }
            }

            /// <summary>
            /// This is async void, so an exception thrown by the reader or the sink cannot be
            /// caught by the caller.
            /// </summary>
            private async void SendUpdate()
            {
                // The value is read on the raising thread before any switch. The sink gets the
                // value as it was when the event fired, not when it runs.
                var val = _reader(_target);
                // When already on the UI thread, the sink runs at once with no await. Otherwise it
                // is posted and runs later, after the handler returns.
                if (_uiThread && !UIThread.IsOnUIThread)
                {
                    await UIThread.Instance;
                }

                _sink(val);
            }

            public void Dispose()
            {
                _target.PropertyChanged -= TargetOnPropertyChanged;
            }
        }
    }
}
