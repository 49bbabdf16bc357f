// Stand-in for Syncfusion.Licensing: the stand-in controls show no licence banner, so the key is only taken.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        public static void RegisterLicense(string licenseKey)
        {
        }
    }
}
