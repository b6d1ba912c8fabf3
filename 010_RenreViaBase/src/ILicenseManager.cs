/*
 * Answers whether a feature may be used, with variants excluding demo mode or UI, and shows
 * license details.
 */
namespace RenreVia.Base
{
    public interface ILicenseManager
    {
        bool CanUseFeature(FeatureInfo featureInfo);
        bool CanUseFeatureNoDemo(FeatureInfo featureInfo);
        bool CanUseFeatureNoDemoNoUI(FeatureInfo featureInfo);
        void ShowLicenseInfo();
    }
}
