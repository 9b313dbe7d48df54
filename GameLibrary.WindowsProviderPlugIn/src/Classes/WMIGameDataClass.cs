/*
 * Plain holder for one WMI game entry; the discovery engine fills Id, Name, InstallationPath and
 * ApplicationExePath from WMI data, shortcuts or the registry.
 */
using System;

namespace GameLibrary.WindowsProviderPlugIn.Classes
{
    public class WMIGameDataClass
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string InstallationPath { get; set; }
        public string ApplicationExePath { get; set; }
        public string ApplicationIconPath { get; set; }
        public string ConfigGDFBinaryPath { get; set; }
        public string ResourceIDForGDFInfo { get; set; }
    }
}
