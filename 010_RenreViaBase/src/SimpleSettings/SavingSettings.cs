/*
 * Persisted saving details, telescope and observer text, under the "Saving" prefix.
 */
namespace RenreVia.Base.SimpleSettings
{
    public class SavingSettings : SimpleSettings<SavingSettings>
    {
        public string Telescope { get; set; }

        public string Observer { get; set; }

        protected override string GetPrefix() => "Saving";
    }
}
