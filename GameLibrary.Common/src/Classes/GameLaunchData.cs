namespace GameLibrary.Common.Classes
{
    /// <summary>
    /// A plain holder. Nothing here is checked or normalised.
    /// </summary>
    public class GameLaunchData : IGameLaunchData
    {
        public string Title { get; set; }
        public string LaunchPath { get; set; }
        public string LaunchArguments { get; set; }
        public string LaunchWorkingDirectory { get; set; }
    }
}
