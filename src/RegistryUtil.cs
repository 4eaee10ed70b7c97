/*
 * Looks up the Language value that an installer left under a product's Uninstall key in HKLM. It
 * checks the 64-bit registry view first, then the 32-bit one.
 */
using Microsoft.Win32;

public static class RegistryUtil
{
    private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";

    /// <summary>
    /// インストーラーが記録した言語ID (Uninstall キーの Language)。64bit、32bit の順に探し、無ければ -1。
    /// </summary>
    public static int GetInstallLanguage(string guid)
    {
        foreach (var view in new[] { RegistryView.Registry64, RegistryView.Registry32 })
        {
            using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
            using (var key = baseKey.OpenSubKey(UninstallKey + guid))
            {
                // Only a DWORD matches the int pattern. A missing key makes key null, and the
                // search moves on to the next view.
                if (key?.GetValue("Language") is int language)
                {
                    return language;
                }
            }
        }
        return -1;
    }
}
