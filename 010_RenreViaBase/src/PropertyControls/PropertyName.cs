/*
 * Pairs a canonical property name with its display form. The display form is translated in the
 * Controls category unless translation is switched off.
 */
using RenreVia.Translation;

namespace RenreVia.Base.PropertyControls
{
    public class PropertyName
    {
        /// <summary>
        /// Lets the caller skip translation. The name is kept as given and the Id defaults to
        /// Other.
        /// </summary>
        public static PropertyName CreateFallback(string name, bool translate)
        {
            return new PropertyName(name, translate);
        }
        /// <summary>
        /// Always translates the name and attaches one of the common property ids.
        /// </summary>
        internal static PropertyName Create(string canonicalName, CommonPropertyIDs id = CommonPropertyIDs.Other)
        {
            return new PropertyName(canonicalName, true, id);
        }

        /// <summary>
        /// A translated name, as the camera plug-ins create their own controls' names.
        /// </summary>
        public PropertyName(string canonicalName) : this(canonicalName, true)
        {
        }

        private PropertyName(string canonicalName, bool translate, CommonPropertyIDs id = CommonPropertyIDs.Other)
        {
            // CanonicalName always keeps the untranslated input, whichever DisplayName results.
            DisplayName = translate
                              ? TranslationProvider.Instance.Translate(canonicalName, TranslationCategory.Controls)
                              : canonicalName;
            Id = id;
            CanonicalName = canonicalName;
        }

        public string DisplayName { get; }
        public CommonPropertyIDs Id { get; }
        public string CanonicalName { get; }
        /// <summary>
        /// No constructor or factory here sets this flag; callers set it.
        /// </summary>
        public bool Fallback { get; set; }
    }
}
