// Stand-in: the maker's licence key check cannot be had here, so ValidateLicenseKey refuses every
// key. No key, stored file or setting passes it.
using System.IO;
using System.Windows.Forms;

namespace MaskShot
{
    public static class LicenseHelper
    {
        /// <summary>
        /// A stored key counts only when it still validates, so a file written by hand does not
        /// pass.
        /// </summary>
        public static bool IsLicensed()
        {
            string path = Path.Combine(Application.StartupPath, "DAT", "license.dat");
            return File.Exists(path) && ValidateLicenseKey(File.ReadAllText(path));
        }

        public static bool ValidateLicenseKey(string key)
        {
            return false;
        }

        public static void SaveLicense(string key)
        {
            string folder = Path.Combine(Application.StartupPath, "DAT");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "license.dat"), key);
        }
    }
}
