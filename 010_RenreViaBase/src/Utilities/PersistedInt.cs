// ReSharper disable once CheckNamespace
namespace RenreVia.Base.Utilities
{
    /// <summary>
    /// A persisted int, stored as text like SimpleSettings.SetInt.
    /// </summary>
    public class PersistedInt : PersistedValue<int>
    {
        public PersistedInt(string key, int defaultValue = 0) : base(key, defaultValue)
        {
        }

        protected override int Read(SimpleSettings store, string key, int defaultValue) => store.GetInt(key, defaultValue);

        protected override void Write(SimpleSettings store, string key, int value) => store.SetInt(key, value);
    }
}
