namespace GameLibrary.Helpers.Classes
{
    /// <summary>
    /// What a shortcut (.lnk) starts.
    /// </summary>
    public class WScriptShortcutData
    {
        public string TargetPath { get; set; }
        public string Arguments { get; set; }
        public string WorkingDirectory { get; set; }
    }
}
