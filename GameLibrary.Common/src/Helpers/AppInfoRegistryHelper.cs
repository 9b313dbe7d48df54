using Microsoft.Win32;
using System;
using System.Text.RegularExpressions;

namespace GameLibrary.Common.Helpers
{
    public static class AppInfoRegistryHelper
    {
        private const string UNINSTALL_REGISTRY_KEY = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        /// <summary>
        /// Finds the installed application whose DisplayName is the name, ignoring case, in the
        /// machine's 64-bit and 32-bit views, then the user's. iconPath is its DisplayIcon without
        /// quotes or icon index, installLocation its InstallLocation. True when an icon path was found.
        /// </summary>
        public static bool GetAppInfo(string name, out string iconPath, out string installLocation)
        {
            iconPath = null;
            installLocation = null;

            // The order decides which entry wins when a name is registered in more than one view:
            // the machine's 64-bit view first, the user's last.
            var hives = new[]
            {
                Tuple.Create(RegistryHive.LocalMachine, RegistryView.Registry64),
                Tuple.Create(RegistryHive.LocalMachine, RegistryView.Registry32),
                Tuple.Create(RegistryHive.CurrentUser, RegistryView.Default)
            };

            foreach (var hive in hives)
            {
                // A view that cannot be opened or read is skipped, so the remaining views are
                // still searched.
                try
                {
                    using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive.Item1, hive.Item2))
                    using (RegistryKey uninstallKey = baseKey.OpenSubKey(UNINSTALL_REGISTRY_KEY, false))
                    {
                        if (uninstallKey == null)
                        {
                            continue;
                        }

                        foreach (string appKeyName in uninstallKey.GetSubKeyNames())
                        {
                            using (RegistryKey appKey = uninstallKey.OpenSubKey(appKeyName, false))
                            {
                                // Subkeys that cannot be opened give null here and are skipped
                                // like names that do not match.
                                if (!string.Equals(appKey?.GetValue("DisplayName")?.ToString(), name, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    continue;
                                }

                                // Strips a trailing icon index and all quotes. For example,
                                // "C:\App\app.exe",0 becomes C:\App\app.exe.
                                iconPath = Regex.Replace(appKey.GetValue("DisplayIcon")?.ToString() ?? string.Empty, @",-?\d+$", "").Replace("\"", "");
                                installLocation = appKey.GetValue("InstallLocation")?.ToString();
                                // A match without a DisplayIcon keeps the search going. Its
                                // InstallLocation stays in the out value unless a later match
                                // replaces it.
                                if (!string.IsNullOrEmpty(iconPath))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            // Cleared because a match without an icon has left an empty string here.
            iconPath = null;
            return false;
        }
    }
}
