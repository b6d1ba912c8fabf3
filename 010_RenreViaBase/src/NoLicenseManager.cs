using System.Windows.Forms;
using RenreVia.Base.Utilities;

namespace RenreVia.Base
{
    /// <summary>
    /// The licence manager used when no licence is installed: no licensed feature may be used.
    /// The checks that may show UI tell the user through a notification; the NoUI check only logs.
    /// </summary>
    internal sealed class NoLicenseManager : ILicenseManager
    {
        public bool CanUseFeature(FeatureInfo featureInfo)
        {
            Refuse(featureInfo, true);
            return false;
        }

        public bool CanUseFeatureNoDemo(FeatureInfo featureInfo)
        {
            Refuse(featureInfo, true);
            return false;
        }

        public bool CanUseFeatureNoDemoNoUI(FeatureInfo featureInfo)
        {
            Refuse(featureInfo, false);
            return false;
        }

        public void ShowLicenseInfo()
        {
            MessageBoxHub.Instance.Show(
                $"No {LicenseProxy.ProductName} licence is installed, so the licensed features are not available.",
                LicenseProxy.ProductName + " Licence", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private static void Refuse(FeatureInfo featureInfo, bool tellUser)
        {
            var name = featureInfo?.FeatureName ?? "This feature";
            Logger.Info($"Licence check : '{name}' is not licensed");
            if (tellUser)
            {
                NotificationHub.SendNotification(new NotificationMessage(
                    $"{name} needs a {LicenseProxy.ProductName} licence, and none is installed.",
                    NotificationStatus.Warning));
            }
        }
    }
}
