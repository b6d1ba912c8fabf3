using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace RenreVia.Base.PropertyControls
{
    /// <summary>
    /// Saves settings to, and restores them from, capture profiles. Each setting is one line
    /// "CanonicalName=value"; ReadValue gets the text after the '='. Numbers are written in the
    /// invariant culture so that they round-trip exactly; a setting left to the camera is written
    /// as "Auto".
    /// </summary>
    public static class PropertyUtils
    {
        public const string AutoText = "Auto";

        public static void WriteValue<T>(IValuePropertyControlT<T> control, TextWriter tw) where T : struct
        {
            var text = control.AutoAvailable && control.Automatic ? AutoText : FormatNumber(control.Value);
            WriteLine(control, tw, text);
        }

        /// <summary>
        /// Accepts the invariant number written by WriteValue, and falls back to the control's own
        /// parsing of displayed text (such as "20 ms").
        /// </summary>
        public static void ReadValue<T>(IValuePropertyControlT<T> control, string value) where T : struct
        {
            var text = (value ?? "").Trim();
            if (IsAuto(text))
            {
                SetAutomatic(control);
                return;
            }

            var parsed = ParseNumber<T>(text) ?? control.TryParse(text);
            if (parsed == null)
                throw new FormatException($"'{value}' is not a valid value for {control.Name.CanonicalName}");

            SetManual(control);
            control.Value = parsed.Value;
        }

        public static void WriteValue(IDiscreteValuePropertyControl control, TextWriter tw)
        {
            var text = control.AutoAvailable && control.Automatic ? AutoText : control.Value;
            WriteLine(control, tw, text);
        }

        /// <summary>
        /// The text must be one of the available values, unless the control accepts new ones.
        /// </summary>
        public static void ReadValue(IDiscreteValuePropertyControl control, string value)
        {
            var text = (value ?? "").Trim();
            var available = control.AvailableValues.ToList();
            if (!available.Contains(text))
            {
                if (IsAuto(text))
                {
                    SetAutomatic(control);
                    return;
                }
                if (!control.CanAddNewValues)
                    throw new ArgumentException($"'{value}' is not one of the values of {control.Name.CanonicalName}: {string.Join(", ", available)}");
            }

            SetManual(control);
            control.Value = text;
        }

        /// <summary>
        /// Line breaks and backslashes in the text are escaped, so the setting stays on one line.
        /// </summary>
        public static void WriteValue(IStringPropertyControl control, TextWriter tw)
        {
            WriteLine(control, tw, Escape(control.Value ?? ""));
        }

        public static void ReadValue(IStringPropertyControl control, string value)
        {
            control.Value = Unescape(value ?? "");
        }

        private static void WriteLine(IBasePropertyControl control, TextWriter tw, string text)
        {
            tw.WriteLine($"{control.Name.CanonicalName}={text}");
        }

        private static bool IsAuto(string text)
        {
            return string.Equals(text, AutoText, StringComparison.OrdinalIgnoreCase);
        }

        private static void SetAutomatic(IValuePropertyControl control)
        {
            if (!control.AutoAvailable)
                throw new InvalidOperationException($"{control.Name.CanonicalName} cannot be set to automatic");
            control.Automatic = true;
        }

        /// <summary>
        /// A value set by hand is ignored while the control is automatic, so auto is switched off
        /// first.
        /// </summary>
        private static void SetManual(IValuePropertyControl control)
        {
            if (control.AutoAvailable && control.Automatic)
                control.Automatic = false;
        }

        private static string FormatNumber<T>(T value) where T : struct
        {
            switch (value)
            {
                case double d:
                    return d.ToString("R", CultureInfo.InvariantCulture);
                case float f:
                    return f.ToString("R", CultureInfo.InvariantCulture);
                default:
                    return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        private static T? ParseNumber<T>(string text) where T : struct
        {
            try
            {
                return (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                return null;
            }
            catch (InvalidCastException)
            {
                return null;
            }
            catch (OverflowException)
            {
                return null;
            }
        }

        private static string Escape(string text)
        {
            return text.Replace("\\", "\\\\").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        private static string Unescape(string text)
        {
            var sb = new StringBuilder(text.Length);
            for (var i = 0; i < text.Length; i++)
            {
                var c = text[i];
                if (c == '\\' && i + 1 < text.Length)
                {
                    var next = text[++i];
                    switch (next)
                    {
                        case 'r':
                            sb.Append('\r');
                            break;
                        case 'n':
                            sb.Append('\n');
                            break;
                        default:
                            sb.Append(next);
                            break;
                    }
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }
    }
}
