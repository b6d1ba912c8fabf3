/*
 * Defines the property-grid categories: each CategoryName pairs a fixed key name with a translated
 * display name and a background colour held as the name of a Brushes property, and CategoryNames
 * holds the shared instances. ControlMap matches categories with ==, which for this class compares
 * references, so two instances with the same text are different categories and these static
 * instances act as the keys.
 */
using System.Diagnostics;
using System.Windows.Media;
using RenreVia.Translation;

namespace RenreVia.Base.PropertyControls
{
    [DebuggerDisplay("{Name}")]
    public class CategoryName
    {
        public string Name { get; }

        /// <summary>
        /// The WPF brush is made only when the panel asks for it (by its Brushes name), so that
        /// categories also work where there is no WPF (Mono).
        /// </summary>
        public Brush Background => (Brush)typeof(Brushes).GetProperty(_background).GetValue(null);

        /// <summary>
        /// Name of a static Brushes property; it must match one exactly, since a miss makes
        /// GetProperty return null and Background throw.
        /// </summary>
        private readonly string _background;

        internal CategoryName(string name, string background = null)
        {
            // With no colour given, the category is drawn transparent.
            _background = background ?? nameof(Brushes.Transparent);
            Name = name;
            // The translation is looked up once, here, so DisplayName keeps the text of the
            // language that was active when the instance was built.
            DisplayName = TranslationProvider.Instance.Translate(name, TranslationCategory.Controls);
        }

        public string DisplayName { get; }
    }

    public static class CategoryNames
    {
        public static readonly CategoryName CaptureFormatAndArea = new CategoryName("Capture Format and Area", nameof(Brushes.LightGray));
        public static readonly CategoryName CameraControls = new CategoryName("Camera Controls", nameof(Brushes.AntiqueWhite));
        public static readonly CategoryName ImageControls = new CategoryName("Image Controls", nameof(Brushes.AliceBlue));
        public static readonly CategoryName DisplayControls = new CategoryName("Display Histogram Stretch", nameof(Brushes.LightPink));
        public static readonly CategoryName ProcessingControls = new CategoryName("Processing Controls", nameof(Brushes.DarkKhaki));
        public static readonly CategoryName ThermalControls = new CategoryName("Thermal Controls", nameof(Brushes.LightSkyBlue));
        public static readonly CategoryName MiscControls = new CategoryName("Misc Controls", nameof(Brushes.Thistle));
        public static readonly CategoryName WhiteBalance = new CategoryName("White Balance", nameof(Brushes.White));
        public static readonly CategoryName GPSControls = new CategoryName("GPS Controls", nameof(Brushes.PowderBlue));
        /// <summary>
        /// Its key name comes from a resource string rather than a literal, and is then translated
        /// like the others.
        /// </summary>
        public static readonly CategoryName Preprocessing = new CategoryName(Resource.BaseImageProvider_GetControls_Preprocessing, nameof(Brushes.Lavender));
        public static readonly CategoryName ScopeControls = new CategoryName("Scope Controls", nameof(Brushes.LemonChiffon));
        public static readonly CategoryName TestingControls = new CategoryName("Testing Controls", nameof(Brushes.Thistle));

        // For DirectShow cameras
        public static readonly CategoryName VideoFormat = new CategoryName("Video Format", nameof(Brushes.LightGray));
        /// <summary>
        /// Several DirectShow categories reuse the colours of the general ones above, so colour
        /// alone does not identify a category.
        /// </summary>
        public static readonly CategoryName CameraControl = new CategoryName("Camera Control", nameof(Brushes.AntiqueWhite));
        public static readonly CategoryName VideoProcAmp = new CategoryName("Video Proc Amp", nameof(Brushes.AliceBlue));
        public static readonly CategoryName VideoCaptureFilter = new CategoryName("Video Capture Filter", nameof(Brushes.DarkSeaGreen));
        public static readonly CategoryName CaptureProfiles = new CategoryName("Capture Profiles", nameof(Brushes.Transparent));
    }
}
