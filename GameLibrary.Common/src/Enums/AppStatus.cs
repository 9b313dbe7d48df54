namespace GameLibrary.Common.Enums
{
    /// <summary>
    /// Status of a game or app. The files spell some values two ways; such spellings share a value.
    /// </summary>
    public enum AppStatus
    {
        Unknown = 0,
        UNKNOWN = Unknown,
        Installed = 1,
        INSTALLED = Installed,
        NotInstalled = 2,
        UNINSTALLED = NotInstalled,
        REMOVED = 3,
        DOWNLOADING = 4,
        NOT_DOWNLOADED = 5,
        Found = 6,
        NotFound = 7,
        Hide = 8
    }
}
