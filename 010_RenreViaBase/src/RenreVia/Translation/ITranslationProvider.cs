using System;
using System.Collections.Generic;

namespace RenreVia.Translation
{
    /// <summary>
    /// Turns the program's English texts into the user's language. The category (and optional
    /// context) says where a text is used, so that one English word can translate differently.
    /// </summary>
    public interface ITranslationProvider
    {
        string Translate(string baseText, TranslationCategory category, string context = null);

        string TranslateFormat(FormattableString formattableString, TranslationCategory category, string context = null);

        /// <summary>
        /// The (base text, translated text) pairs known for a category and context
        /// </summary>
        IEnumerable<(string, string)> GetFormattedStrings(TranslationCategory category, string context);
    }
}
