using System;
using System.ComponentModel;
using System.Globalization;

namespace RenreVia.Base.Utilities
{
    /// <summary>
    /// One named value kept in the SimpleSettings store (the "misc" key), with the default used
    /// while nothing is stored. Every read goes to the store, so two instances with the same key
    /// see each other's writes. PersistedInt, PersistedFloat, PersistedString and PersistedBool are
    /// this class for their type; bools and ints use SimpleSettings' own text forms, other types
    /// their invariant-culture text.
    /// </summary>
    public class PersistedValue<T>
    {
        private readonly SimpleSettings _store;

        public PersistedValue(string key, T defaultValue)
        {
            Key = key;
            DefaultValue = defaultValue;
            _store = new SimpleSettings();
        }

        public string Key { get; }

        public T DefaultValue { get; }

        public T Value
        {
            get { return Read(_store, Key, DefaultValue); }
            set { Write(_store, Key, value); }
        }

        protected virtual T Read(SimpleSettings store, string key, T defaultValue)
        {
            if (typeof(T) == typeof(bool))
                return (T)(object)store.GetBool(key, (bool)(object)defaultValue);
            if (typeof(T) == typeof(int))
                return (T)(object)store.GetInt(key, (int)(object)defaultValue);
            var text = store.GetString(key, null);
            if (text == null)
                return defaultValue;
            if (typeof(T) == typeof(string))
                return (T)(object)text;
            try
            {
                // A stored text that does not convert falls back to the default.
                return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(text);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        protected virtual void Write(SimpleSettings store, string key, T value)
        {
            if (typeof(T) == typeof(bool))
                store.SetBool(key, (bool)(object)value);
            else if (typeof(T) == typeof(int))
                store.SetInt(key, (int)(object)value);
            else if (value == null)
                store.DeleteValue(key);
            else
                store.SetString(key, TypeDescriptor.GetConverter(typeof(T)).ConvertToInvariantString(value));
        }

        public static implicit operator T(PersistedValue<T> persisted)
        {
            return persisted.Value;
        }

        public override string ToString()
        {
            return Convert.ToString(Value, CultureInfo.InvariantCulture);
        }
    }
}
