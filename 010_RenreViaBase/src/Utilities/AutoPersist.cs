using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading.Tasks;

// ReSharper disable once CheckNamespace
namespace RenreVia.Base.Utilities
{
    /// <summary>
    /// A class that will automatically persist the value of a properties to disk
    /// and restore it when the program is restarted. The class will automatically try to detect
    /// each property of the object that needs saving, and persist the value
    /// </summary>
    public class AutoPersist
    {
        internal enum PersistenceType
        {
            Float, String, None, Int, Bool, Enum
        }

        private Task _task;
        private readonly List<Action> _fetchers = new List<Action>();
        private readonly List<Action> _storers = new List<Action>();
        
        private readonly List<(Action action, string prop)> _reseters = new List<(Action action, string prop)>();

        /// <summary>
        /// Create an AutoPersist instance that will persist the settings for settable properties of target.
        /// The keys for persistance will be "prefix.propname" where propname is the name of the property
        /// that has its settings persisted.
        /// The class will automatically attempt to persist any settable property that is of a supported
        /// type (string, float, double).
        /// </summary>
        /// <param name="target">The object whose properties are to be automatically persisted</param>
        /// <param name="prefix">The prefix to use when looking for stored settings</param>
        public AutoPersist(object target, String prefix)
        {
            // Only public instance properties are considered; a property is persisted only if it
            // has a public setter and no IgnoreDataMemberAttribute.
            var props = target.GetType().GetProperties();
            foreach (var prop in props)
            {
                if (prop.CanRead && prop.CanWrite && prop.GetSetMethod() != null
                                 && !prop.GetCustomAttributes<IgnoreDataMemberAttribute>().Any())
                {
                    // The value held by the property at construction time, before Load runs,
                    // becomes the default that Reset restores.
                    var defVal = prop.GetValue(target);
                    // Reset callbacks are registered for every readable and writable property,
                    // including those whose type maps to None and is never stored.
                    _reseters.Add((()=> prop.SetValue(target, defVal), prop.Name));
                    
                    var persistenceType = GetPersistenceType(prop.PropertyType);
                    switch (persistenceType)
                    {
                        case PersistenceType.Float:
                            // Double properties also map to Float, so they are held as single
                            // precision and a double such as 0.1 comes back slightly changed after
                            // a save and reload.
                            float val = Convert.ToSingle(prop.GetValue(target));
                            var persistedFloat = new PersistedFloat(prefix + "." + prop.Name, val);
                            _fetchers.Add(() => prop.SetValue(target, persistedFloat.Value ));
                            _storers.Add(() => persistedFloat.Value = Convert.ToSingle(prop.GetValue(target)));
                            break;

                        case PersistenceType.Int:
                            // Short, ushort and byte values are widened to int for storage; on
                            // load the int is converted back to the property's declared type
                            // before it is passed to SetValue.
                            int ival = Convert.ToInt32(prop.GetValue(target));
                            var persistedInt = new PersistedInt(prefix + "." + prop.Name, ival);
                            _fetchers.Add(() => prop.SetValue(target, Convert.ChangeType(persistedInt.Value, prop.PropertyType)));
                            _storers.Add(() => persistedInt.Value = Convert.ToInt32(prop.GetValue(target)));
                            break;

                        case PersistenceType.String:
                            // A null string is passed on as the initial stored value.
                            string sval = (string)prop.GetValue(target);
                            var persistedString = new PersistedString(prefix + "." + prop.Name, sval);
                            _fetchers.Add(() => prop.SetValue(target, persistedString.Value));
                            _storers.Add(() => persistedString.Value = (string)prop.GetValue(target));
                            break;
                        
                        case PersistenceType.Bool:
                            bool bval = (bool)prop.GetValue(target);
                            var persistedBool = new PersistedBool(prefix + "." + prop.Name, bval);
                            _fetchers.Add(() => prop.SetValue(target, persistedBool.Value));
                            _storers.Add(() => persistedBool.Value = (bool)prop.GetValue(target));
                            break;

                        case PersistenceType.Enum:
                            // Enums are stored by name rather than by number, so reordering the
                            // members keeps saved settings valid, but renaming a member does not.
                            var eval = prop.GetValue(target).ToString();
                            var persistedEnum = new PersistedString(prefix + "." + prop.Name, eval);
                            // Parsing happens on each load, so a stored name that no longer exists
                            // falls back to the first declared value instead of throwing.
                            _fetchers.Add(() => prop.SetValue(target, ParseEnum(prop, persistedEnum)));
                            _storers.Add(() => persistedEnum.Value = prop.GetValue(target).ToString());
                            break;
                            
                    }
                }
            }
            // Load runs at the end of the constructor, so the target's properties already hold the
            // persisted values once construction returns.
            Load();
        }

        /// <summary>
        /// Attempts to parse a stored value as an Enum value, and returns the default value if the
        /// parsing fails.
        /// </summary>
        /// <param name="prop">The property that we need to set can be used to get the correct type of enum</param>
        /// <param name="persistedString">The persisted string value that we are going to attempt to parse</param>
        /// <returns>The parsed value or a default value if parsing fails</returns>
        private static object ParseEnum(PropertyInfo prop, PersistedString persistedString)
        {
            try
            {
                return Enum.Parse(prop.PropertyType, persistedString.Value);
            }
            catch (Exception e)
            {
                Logger.Warn(e, $"Failed to parse {persistedString.Value} as {prop.PropertyType}");
                // The fallback is the first value in declaration order, which is not necessarily
                // the property's construction-time value.
                return Enum.GetValues(prop.PropertyType).OfType<object>().First();
            }
        }

        /// <summary>
        /// Resets all the properties to their default values.
        /// </summary>
        public void Reset()
        {
            foreach (var (action, _) in _reseters)
            {
                action();   
            }
            // Reset goes through the delayed Save, so the restored defaults reach storage about 5
            // seconds later, not at once.
            Save();
        }

        /// <summary>
        /// Resets the named properties to their default values. Only settings which are persisted
        /// using AutoPersist will be reset.
        /// </summary>
        /// <param name="names"></param>
        public void Reset(params string[] names)
        {
            // Names that match no persisted property are ignored, and an empty list resets nothing
            // but still schedules a save.
            foreach (var (action, _) in _reseters.Where(x=>names.Contains(x.prop)))
            {
                action();
            }
            Save();
        }

        /// <summary>
        /// Loads all the properties from storage
        /// </summary>
        public void Load()
        {
            foreach (var fetch in _fetchers)
            {
                fetch();
            }
        }

        /// <summary>
        /// Saves all the properties to storage (if a save isn't already pending)
        /// </summary>
        public void Save()
        {
            // Calls made while a save is pending are merged into it; the storers read the property
            // values when the delay ends, so later changes are still picked up.
            if (_task == null || _task.IsCompleted)
            {
                // Wait 5 seconds and then store the data
                _task = Task.Delay(5000);
                // The storers run on a thread pool thread, not the caller's, and any exception
                // they throw is left unobserved in the returned task.
                _task.ContinueWith(t =>
                {
                    foreach (var store in _storers)
                    {
                        store();
                    }
                });
            }
        }

        /// <summary>
        /// Gets the type of persistence that the supplied type will use
        /// </summary>
        /// <param name="propType">The type that is to be persisted</param>
        /// <returns>The type of persistence</returns>
        private static PersistenceType GetPersistenceType(Type propType)
        {
            if (propType == typeof(float) || propType == typeof(double))
            {
                return PersistenceType.Float;
            }
            if (propType == typeof(string))
            {
                return PersistenceType.String;
            }
            // Long, uint, sbyte and decimal are not listed here and fall through to None, so they
            // are never persisted.
            if (propType == typeof(short) || propType == typeof(int) || propType == typeof(ushort) || propType == typeof(byte))
            {
                return PersistenceType.Int;
            }
            if (propType == typeof(bool))
            {
                return PersistenceType.Bool;
            }

            if (propType.IsEnum)
            {
                return PersistenceType.Enum;
            }

            return PersistenceType.None;
        }
    }
}
