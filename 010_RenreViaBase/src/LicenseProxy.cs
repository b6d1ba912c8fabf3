namespace RenreVia.Base
{
    /// <summary>
    /// Where the program asks whether a licensed feature may be used. No licence exists in this
    /// build, so Instance is a NoLicenseManager, which answers "not licensed" to every feature.
    /// Instance cannot be replaced.
    /// </summary>
    public static class LicenseProxy
    {
        public static string ProductName => "RenreVia";

        public static ILicenseManager Instance { get; } = new NoLicenseManager();
    }
}
