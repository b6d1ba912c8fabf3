using System.Globalization;

// ReSharper disable once CheckNamespace
namespace RenreVia.Base.Utilities
{
    /// <summary>
    /// A persisted float, stored as invariant-culture text so that it reads back the same in any
    /// locale.
    /// </summary>
    public class PersistedFloat : PersistedValue<float>
    {
        public PersistedFloat(string key, float defaultValue = 0) : base(key, defaultValue)
        {
        }

        protected override float Read(SimpleSettings store, string key, float defaultValue)
        {
            var text = store.GetString(key, null);
            return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var result)
                ? result
                : defaultValue;
        }

        protected override void Write(SimpleSettings store, string key, float value) =>
            store.SetString(key, value.ToString("R", CultureInfo.InvariantCulture));
    }
}
