// ReSharper disable once CheckNamespace
namespace RenreVia.Base.Utilities
{
    /// <summary>
    /// A persisted string. A null value is stored as an empty string.
    /// </summary>
    public class PersistedString : PersistedValue<string>
    {
        public PersistedString(string key, string defaultValue = "") : base(key, defaultValue)
        {
        }

        protected override string Read(SimpleSettings store, string key, string defaultValue) => store.GetString(key, defaultValue);

        protected override void Write(SimpleSettings store, string key, string value) => store.SetString(key, value ?? "");
    }
}
