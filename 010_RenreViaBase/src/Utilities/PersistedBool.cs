// ReSharper disable once CheckNamespace
namespace RenreVia.Base.Utilities
{
    /// <summary>
    /// A persisted bool, stored as 1 or 0 like SimpleSettings.SetBool.
    /// </summary>
    public class PersistedBool : PersistedValue<bool>
    {
        public PersistedBool(string key, bool defaultValue = false) : base(key, defaultValue)
        {
        }

        protected override bool Read(SimpleSettings store, string key, bool defaultValue) => store.GetBool(key, defaultValue);

        protected override void Write(SimpleSettings store, string key, bool value) => store.SetBool(key, value);
    }
}
