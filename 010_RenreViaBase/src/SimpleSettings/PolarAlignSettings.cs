/*
 * Persisted polar-alignment options under the "Polar" prefix.
 */
namespace RenreVia.Base.SimpleSettings
{
    public class PolarAlignSettings : SimpleSettings<PolarAlignSettings>
    {
        /// <summary>
        /// Defaults to the northern hemisphere, since false is the type default.
        /// </summary>
        public bool SouthernHemisphere { get; set; }

        public float GaussianBlurAmount { get; set; } = 1f;

        public bool LowRotation { get; set; }

        public bool SuppressHotPixels { get; set; } = true;

        public bool UseDisplayStretch { get; set; } = true;

        public int Sensitivity { get; set; } = 75;

        public bool AdjustForRefraction { get; set; }

        /// <summary>
        /// UserLocation and AscomLocation are separate flags; the Longitude and Latitude below
        /// start at 0 and 51.
        /// </summary>
        public bool UserLocation { get; set; }

        public float Longitude { get; set; }

        public bool AscomLocation { get; set; }

        public float Latitude { get; set; } = 51f;

        public bool Sounds { get; set; }

        public bool OffsetOverlay { get; set; } = true;

        protected override string GetPrefix() => "Polar";
    }

}
