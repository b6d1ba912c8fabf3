using System;
using System.Collections.Generic;

namespace RenreVia.Translation
{
    /// <summary>
    /// Provides static access to the ITranslation service. Also provides a null translator that simply passes through the strings
    /// </summary>
    public class TranslationProvider
    {
        /// <summary>
        /// Defaults to a pass-through translator, so text shows unchanged until another provider is
        /// assigned. Assigning null would leave no provider.
        /// </summary>
        public static ITranslationProvider Instance { get; set; } = new NullTranslationProvider();
    }

    /// <summary>
    /// A simple translator which performs no translation.
    /// </summary>
    public class NullTranslationProvider : ITranslationProvider
    {
        public string Translate(string baseText, TranslationCategory category, string context = null)
        {
            return baseText;
        }

        public string TranslateFormat(FormattableString formattableString, TranslationCategory category,
            string context = null)
        {
            // The text is formatted with the current culture and is not looked up.
            return formattableString.ToString();
        }

        public IEnumerable<(string, string)> GetFormattedStrings(TranslationCategory category, string context)
        {
            // This yields an empty sequence rather than null.
            yield break;
        }
    }
}
