/*
 * Holds a game's id, language, name and list of play tasks as settable properties.
 */
using System.Collections.Generic;

namespace GameLibrary.GOGProviderPlugIn.Classes.GOGInfoFile
{
    public class RootObject
    {
        public string gameId { get; set; }
        public string language { get; set; }
        public string name { get; set; }
        public List<PlayTask> playTasks { get; set; }
    }
}
