namespace GameLibrary.Common
{
    /// <summary>
    /// How a provider's game is started.
    /// </summary>
    public interface IGameLaunchData
    {
        string Title { get; set; }
        string LaunchPath { get; set; }
        string LaunchArguments { get; set; }
        string LaunchWorkingDirectory { get; set; }
    }
}
