using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Configuration;
using System.Reflection;
using System.Xml.Serialization;
using Microsoft.Win32;

// ReSharper disable once CheckNamespace
namespace RenreVia.Base.Utilities
{
    /// <summary>
    /// Keeps application settings under the current user's registry root instead of user.config.
    /// Each major version has its own root key (Software\RenreVia\&lt;major&gt;); settings go in its
    /// "settings" subkey as their serialized text, and SimpleSettings uses its "misc" subkey.
    /// Upgrade copies values from the previous major version's key.
    /// </summary>
    public class RegistrySettingsProvider : SettingsProvider, IApplicationSettingsProvider
    {
        private const string _versionIndependentPath = @"Software\RenreVia";
        private const string _settingsSubKey = @"\settings";

        public override string ApplicationName { get; set; } = "RenreVia";

        public override void Initialize(string name, NameValueCollection config)
        {
            // ApplicationSettingsBase passes a null name, which ProviderBase rejects.
            base.Initialize(string.IsNullOrEmpty(name) ? nameof(RegistrySettingsProvider) : name, config);
        }

        /// <summary>
        /// The key shared by all versions
        /// </summary>
        public static string GetVersionIndependentSubKeyPath() => _versionIndependentPath;

        /// <summary>
        /// The key for this major version
        /// </summary>
        public static string GetRootKeyPath() => GetRootKeyPath(GetMajorVersion());

        /// <summary>
        /// The key of the previous major version, or null when there is none
        /// </summary>
        public static string GetOldRootKeyPath()
        {
            var major = GetMajorVersion();
            return major > 0 ? GetRootKeyPath(major - 1) : null;
        }

        private static string GetRootKeyPath(int major) => _versionIndependentPath + @"\" + major;

        private static int GetMajorVersion()
        {
            var assembly = Assembly.GetEntryAssembly() ?? typeof(RegistrySettingsProvider).Assembly;
            return assembly.GetName().Version?.Major ?? 0;
        }

        public override SettingsPropertyValueCollection GetPropertyValues(SettingsContext context, SettingsPropertyCollection collection)
        {
            var values = new SettingsPropertyValueCollection();
            using (var key = Registry.CurrentUser.OpenSubKey(GetRootKeyPath() + _settingsSubKey))
            {
                foreach (SettingsProperty property in collection)
                {
                    var value = new SettingsPropertyValue(property);
                    // Left alone, the value comes from the property's DefaultValue text.
                    if (key?.GetValue(property.Name) is string stored)
                    {
                        value.SerializedValue = stored;
                        value.IsDirty = false;
                    }
                    values.Add(value);
                }
            }
            return values;
        }

        /// <summary>
        /// Stores every setting whose value differs from its default and removes the others. The
        /// text is made here (type converter, or XmlSerializer for Xml settings) rather than taken
        /// from SerializedValue, whose dirty tracking differs between runtimes and misses
        /// collections changed in place.
        /// </summary>
        public override void SetPropertyValues(SettingsContext context, SettingsPropertyValueCollection collection)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(GetRootKeyPath() + _settingsSubKey))
            {
                foreach (SettingsPropertyValue value in collection)
                {
                    var serialized = Serialize(value.Property, value.PropertyValue);
                    if (serialized == null || serialized == value.Property.DefaultValue as string)
                        key.DeleteValue(value.Name, false);
                    else
                        key.SetValue(value.Name, serialized);
                    value.IsDirty = false;
                }
            }
        }

        private static string Serialize(SettingsProperty property, object value)
        {
            if (value == null)
                return null;
            if (property.SerializeAs == SettingsSerializeAs.Xml)
            {
                using (var writer = new StringWriter(CultureInfo.InvariantCulture))
                {
                    new XmlSerializer(property.PropertyType).Serialize(writer, value);
                    return writer.ToString();
                }
            }
            return TypeDescriptor.GetConverter(property.PropertyType).ConvertToInvariantString(value);
        }

        public SettingsPropertyValue GetPreviousVersion(SettingsContext context, SettingsProperty property)
        {
            var value = new SettingsPropertyValue(property);
            var oldPath = GetOldRootKeyPath();
            if (oldPath == null)
                return value;
            using (var key = Registry.CurrentUser.OpenSubKey(oldPath + _settingsSubKey))
            {
                if (key?.GetValue(property.Name) is string stored)
                    value.SerializedValue = stored;
            }
            return value;
        }

        /// <summary>
        /// Removes the stored settings, so every setting reads its default again
        /// </summary>
        public void Reset(SettingsContext context)
        {
            Registry.CurrentUser.DeleteSubKeyTree(GetRootKeyPath() + _settingsSubKey, false);
        }

        /// <summary>
        /// Copies the previous version's values for settings this version has not stored yet
        /// </summary>
        public void Upgrade(SettingsContext context, SettingsPropertyCollection properties)
        {
            var oldPath = GetOldRootKeyPath();
            if (oldPath == null)
                return;
            using (var oldKey = Registry.CurrentUser.OpenSubKey(oldPath + _settingsSubKey))
            {
                if (oldKey == null)
                    return;
                using (var key = Registry.CurrentUser.CreateSubKey(GetRootKeyPath() + _settingsSubKey))
                {
                    foreach (SettingsProperty property in properties)
                    {
                        if (key.GetValue(property.Name) != null)
                            continue;
                        var old = oldKey.GetValue(property.Name);
                        if (old != null)
                            key.SetValue(property.Name, old);
                    }
                }
            }
        }
    }
}
