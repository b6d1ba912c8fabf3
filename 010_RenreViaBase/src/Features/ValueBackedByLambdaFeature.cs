/*
 * Builds features whose value lives elsewhere and is reached through setter and getter delegates.
 * LambdaFeature caches the last value and calls the setter only when a new value differs. It then
 * re-reads through the getter, so the cache shows what the target reports. The subclasses fix the
 * type to long, double or bool and add the interface each needs; the last one presents the bool as
 * a two-string enum.
 */
using System;
using System.Collections.Generic;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Base.Features
{
    public class LambdaFeature<T> : FeatureBase
    {
        readonly Action<T> _setter;
        readonly Func<T> _getter;
        private T _value;

        public LambdaFeature(PropertyName name, Action<T> setter, Func<T> getter, T min, T max) : base(name)
        {
            _setter = setter;
            _getter = getter;
            Minimum = min;
            Maximum = max;
            // Without a getter the cache starts at the type's default and changes only on set.
            _value = getter != null ? getter() : default(T);
        }  

        public T Minimum { get; }
        public T Maximum { get; }

        public T Value
        {
            get => _value;
            set
            {
                // Uses object Equals, so an equal value skips both the setter and the refresh.
                if (Equals(value, _value)) return;
                
                // The setter runs before the cache updates, so if it throws, the old value stays.
                _setter(value);
                _value = value;
                // Re-reading may replace the written value with the one the target reports.
                Refresh();
            }
        }

        public override void Refresh()
        {
            if(_getter != null)
                _value = _getter();
        }
    }

    public class LambdaIntFeature : LambdaFeature<long>, IIntFeature
    {
        public LambdaIntFeature(PropertyName name, Action<long> setter, Func<long> getter, long min, long max) : base(name, setter, getter, min, max)
        {
        }

        /// <summary>
        /// Integers move in steps of one between the given bounds.
        /// </summary>
        public long Step => 1;
    }

    public class LambdaDoubleFeature : LambdaFeature<double>, IDoubleFeature
    {

        public LambdaDoubleFeature(PropertyName name, Action<double> setter, Func<double> getter, double min, double max) : base(name, setter, getter, min, max)
        {
        }
    }

    public class LambdaBoolFeature : LambdaFeature<bool>, IBoolFeature
    {

        /// <summary>
        /// Bounds are fixed at false and true.
        /// </summary>
        public LambdaBoolFeature(PropertyName name, Action<bool> setter, Func<bool> getter) : base(name, setter, getter, false, true)
        {
        }
    }

    public class LambdaBoolAsEnumFeature : LambdaFeature<bool>, IEnumFeature
    {
        readonly List<string> _values;

        public LambdaBoolAsEnumFeature(PropertyName name, Action<bool> setter, Func<bool> getter, string falseVal, string trueVal) : base(name, setter, getter, false, true)
        {
            _values = new List<string> { falseVal, trueVal };
        }

        /// <summary>
        /// Implemented explicitly so that the public Value stays the bool; index 1 holds the true
        /// string.
        /// </summary>
        string IEnumFeature.Value
        {
            get => _values[Value ? 1 : 0];
            // Any string other than trueVal, unknown ones included, sets false.
            set => Value = _values.IndexOf(value) == 1;
        }

        public IEnumerable<string> GetAvailableValues()
        {
            return _values;
        }
    }
}
