/*
 * Persisted guiding options under the "Guiding" prefix, by default pointing at PHD2 on localhost
 * port 4400.
 */
namespace RenreVia.Base.SimpleSettings
{
    public class GuidingSettings : SimpleSettings<GuidingSettings>
    {
        public const string AppNamePHD = "PHD2";
        public const string AppNameMGEN3 = "MGEN3";
        public const string AppNameDitherOnly = "Mount Dither";

        public string PHD2Host { get; set; } = "localhost";

        public int PHD2Port { get; set; } = 4400;

        /// <summary>
        /// Holds one of the three AppName constants above; the default selects PHD2.
        /// </summary>
        public string ApplicationName { get; set; } = AppNamePHD;

        public int MaxDitherStep { get; set; } = 20;

        public float SettledThreshold { get; set; } = 2f;

        public int MinSettleTime { get; set; } = 5;

        /// <summary>
        /// The defaults give a settle window from 5 to 60.
        /// </summary>
        public int MaxSettleTime { get; set; } = 60;

        public bool DitherRAOnly { get; set; }

        protected override string GetPrefix() => "Guiding";
    }
}
