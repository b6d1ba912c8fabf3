using System;

// ReSharper disable once CheckNamespace
namespace RenreVia.Base.Utilities
{
    /// <summary>
    /// A persisted enum value, stored by name (flags as "A, B"). A stored name that no longer
    /// parses gives the default.
    /// </summary>
    public class PersistedEnum<T> : PersistedValue<T> where T : struct
    {
        public PersistedEnum(string key, T defaultValue = default(T)) : base(key, defaultValue)
        {
        }

        protected override T Read(SimpleSettings store, string key, T defaultValue)
        {
            var text = store.GetString(key, null);
            return Enum.TryParse(text, out T result) ? result : defaultValue;
        }

        protected override void Write(SimpleSettings store, string key, T value) => store.SetString(key, value.ToString());
    }
}
