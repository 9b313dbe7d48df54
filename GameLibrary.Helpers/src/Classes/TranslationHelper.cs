using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace GameLibrary.Helpers.Classes
{
    public static class TranslationHelper
    {
        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
        private static extern int SHLoadIndirectString(string source, StringBuilder output, int outputSize, IntPtr reserved);

        /// <summary>
        /// The shortcut's localized name from the [LocalizedFileNames] section of the desktop.ini
        /// beside it; null when there is none, or when it is an indirect resource string (@file,-id)
        /// that the Windows shell is not there to resolve.
        /// </summary>
        public static string GetDisplayTitle(string shortcutPath)
        {
            try
            {
                string desktopIni = Path.Combine(Path.GetDirectoryName(shortcutPath), "desktop.ini");
                if (!File.Exists(desktopIni))
                {
                    return null;
                }

                bool inSection = false;
                foreach (string line in File.ReadAllLines(desktopIni))
                {
                    string trimmed = line.Trim();
                    if (trimmed.StartsWith("["))
                    {
                        inSection = trimmed.Equals("[LocalizedFileNames]", StringComparison.InvariantCultureIgnoreCase);
                        continue;
                    }

                    int separator = trimmed.IndexOf('=');
                    if (!inSection || separator <= 0 || !trimmed.Substring(0, separator).Trim().Equals(Path.GetFileName(shortcutPath), StringComparison.InvariantCultureIgnoreCase))
                    {
                        continue;
                    }

                    string value = trimmed.Substring(separator + 1).Trim();
                    if (!value.StartsWith("@"))
                    {
                        return value;
                    }

                    var output = new StringBuilder(1024);
                    return SHLoadIndirectString(value, output, output.Capacity, IntPtr.Zero) == 0 ? output.ToString() : null;
                }
            }
            catch (Exception)
            {
            }

            return null;
        }
    }
}
