/*
 * Base for settings singletons: each instance hands itself and its prefix to an AutoPersist, which
 * does the saving, loading and resetting.
 */
using RenreVia.Base.Utilities;
using System;

namespace RenreVia.Base.SimpleSettings
{
    public abstract class SimpleSettings<T>
    {
        protected abstract string GetPrefix();
        private readonly AutoPersist _autoPersist;

        protected SimpleSettings()
        {
            // GetPrefix runs here, before the derived constructor body, so overrides must not rely
            // on derived fields.
            _autoPersist = new AutoPersist(this, GetPrefix());
        }

        public static T Instance => _instance.Value;

        public void Save()
        {
            _autoPersist.Save();
        }

        public void Load()
        {
            _autoPersist.Load();
        }

        public void Reset()
        {
            _autoPersist.Reset();
        }

        public void Reset(params string[] names)
        {
            _autoPersist.Reset(names);
        }

        /// <summary>
        /// Lazy&lt;T&gt; builds T through its public parameterless constructor on the first read of
        /// Instance.
        /// </summary>
        public static Lazy<T> _instance = new Lazy<T>();
    }
}
