/*
 * Windows provider's GameDataScrapper; its UpdateGameLaunchData override returns at once, leaving
 * the given games unchanged, and the constructor adds nothing beyond the base.
 */
using GameLibrary.Common;
using GameLibrary.Common.Classes;
using GameLibrary.ProviderPlugIn.Classes;
using System.Collections.Generic;

namespace GameLibrary.WindowsProviderPlugIn.Classes
{
    public class WindowsGameDataScrapper : GameDataScrapper
    {
        public WindowsGameDataScrapper()
        {
                
        }

        public override void UpdateGameLaunchData(IList<IGameData> games)
        {
            return;
        }
    }
}
