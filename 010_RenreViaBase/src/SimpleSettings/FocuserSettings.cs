/*
 * Persisted focuser options, stored under the "Focuser" prefix; the overshoot amount defaults to
 * 200, and other values start at their type defaults.
 */
namespace RenreVia.Base.SimpleSettings
{
    public class FocuserSettings : SimpleSettings<FocuserSettings>
    {
        public BacklashCompensationType BacklashMode { get; set; }

        public int BacklashAmount { get; set; }

        public bool ApproachInwards { get; set; }

        public int OvershootAmount { get; set; } = 200;

        protected override string GetPrefix() => "Focuser";
    }
}
