using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace RenreVia.Base.FileWriters
{
    /// <summary>
    /// Base class for file writers capable of writing rich file headers from the <see cref="FrameInfo.RecordingRichHeader"/> property on <see cref="FrameInfo"/>
    /// </summary>
    public abstract class FileWriterWithRichHeaders : FileWriterBase
    {
        protected FileWriterWithRichHeaders(IFileWriterInfo info)
            : base(info)
        {
        }

        /// <summary>
        /// Extract headers from the given object
        /// </summary>
        /// <param name="thing">Thing to extract from</param>
        /// <returns>All relevant headers in this object and its descendants</returns>
        protected IEnumerable<KeyValuePair<string, (object value, string comment)>> ExtractHeadersFrom(object thing)
        {
            // Null yields nothing, which also ends the recursion for null child properties.
            if (thing == null)
            {
                yield break;
            }
            else
            {
                foreach (var prop in thing.GetType().GetProperties())
                {
                    var attr = prop.GetCustomAttribute<FitsHeaderAttribute>();
                    var value = prop.GetValue(thing);
                    // A dictionary property is flattened into entries with empty comments,
                    // whatever its attribute.
                    if (value is Dictionary<string, object> kvps)
                    {
                        foreach(var kvp in kvps)
                        {
                            yield return new KeyValuePair<string, (object value, string comment)>(Sanitize(kvp.Key), (kvp.Value, ""));
                        }
                        continue;
                    }
                    if (value == null)
                        continue;
                    // Attributed properties become one header each; the rest, other than text and
                    // date/time values, are searched recursively, and a reference cycle would recurse without end.
                    if (attr != null)
                    {
                        yield return new KeyValuePair<string, (object value, string comment)>(attr.HeaderName, (GetValueFor(value), attr.Comment));
                    }
                    else if (!(value is string || value is DateTime || value is DateTimeOffset))
                    {
                        foreach (var child in ExtractHeadersFrom(value))
                            yield return child;
                    }
                }
            }
        }

        private static string Sanitize(string key)
        {
            // Padded so Substring works on short keys; "exposure" becomes "EXPOSURE", and "ab"
            // becomes "AB" after Trim.
            return (key.ToUpper() + "        ").Substring(0, 8).Trim();
        }

        private object GetValueFor(object value)
        {
            switch (value)
            {
                case bool b:
                    return b;
                case int i:
                    return i;
                case uint u:
                    return u;
                case double d:
                    return d;
                case float f:
                    return f;
                default:
                    return value;
            }
        }
    }
}
