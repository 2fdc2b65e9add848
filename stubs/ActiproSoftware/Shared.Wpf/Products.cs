// Stand-in for the Actipro shared library: licence registration (grants nothing, checks nothing).
namespace ActiproSoftware.Products
{
    /// <summary>Licence registration entry point; the stand-in needs no licence and records nothing.</summary>
    public static class ActiproLicenseManager
    {
        /// <summary>Accepts the licensee and key; the stand-in has no licensed features.</summary>
        public static void RegisterLicense(string licensee, string licenseKey)
        {
        }
    }
}
