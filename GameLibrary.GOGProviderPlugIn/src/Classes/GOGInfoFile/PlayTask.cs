namespace GameLibrary.GOGProviderPlugIn.Classes.GOGInfoFile
{
    /// <summary>
    /// One play task of the info file; property names mirror the file's keys.
    /// </summary>
    public class PlayTask
    {
        public bool isPrimary { get; set; }
        public string category { get; set; }
        public string path { get; set; }
        public string arguments { get; set; }
        public string workingDir { get; set; }
    }
}
