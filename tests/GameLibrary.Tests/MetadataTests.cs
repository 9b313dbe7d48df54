/*
 * Starts the local TheGamesDB server, runs discovery, then adds two exes by hand. It checks that
 * the title the server knows gets genre, developer, release date, a boxart URL and a stored cover
 * with colours, and that genre and developer lists are saved. The unknown title ends marked
 * Complete with no metadata at all.
 */
using GameLibrary.Common.Classes;
using GameLibrary.Common.Enums;
using GameLibrary.Domain;
using GameLibrary.Domain.Factories;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace GameLibrary.Tests
{
    /// <summary>
    /// Metadata and covers from TheGamesDB (its stand-in, at the address of App.config).
    /// </summary>
    public class MetadataTests : TestSupport
    {
        [Fact]
        public void AKnownTitleGetsItsMetadataAndBoxartCover()
        {
            string known = File(Path.Combine(Root, "Space Miner.exe"));
            string unknown = File(Path.Combine(Root, "Unknown Tool.exe"));
            // The assertions after this block read data the server supplied, so the lookups and
            // cover download finish inside these calls, before the server stops.
            using (TheGamesDB())
            {
                // Discover initializes the scrapper that both managers share.
                Assert.True(GameDiscoveryManagerFactory.NewGameDiscoveryManager().Discover(Repository));
                IAppDiscoveryManager manager = AppDiscoveryManagerFactory.NewAppDiscoveryManager();
                // The title is taken from the file name without its extension, as the dictionary
                // keys below show: Space Miner.exe becomes Space Miner.
                Assert.True(manager.AddAppToLibrary(known, Repository));
                Assert.True(manager.AddAppToLibrary(unknown, Repository));
            }

            var games = Library().Games.ToDictionary(x => x.Title);
            GameData game = games["Space Miner"];
            Assert.Equal(("Action - Adventure", "Northwind Studio", new DateTime(2015, 6, 1)), (game.Genre, game.Developer, game.ReleasedDate));
            Assert.Equal("http://127.0.0.1:8766/images/space-miner-front.png", game.FanArtUrl);
            // HasFlag with a combined value needs both Complete and DoneGetItOldWay set.
            Assert.True(game.MetadataStatus.HasFlag(MetadataStatus.Complete | MetadataStatus.DoneGetItOldWay));
            // A downloaded boxart cover is named with the ID plus .png, unlike the -icon.png of
            // the icon fallback.
            Assert.Equal(game.ID + ".png", game.FanArtPath);
            Assert.Equal("#FAAA3C", game.FanArtColors.Item1.ToHex());
            Assert.True(System.IO.File.Exists(Path.Combine(Repository, "Covers", game.FanArtPath)));
            Assert.True(System.IO.File.Exists(Path.Combine(Repository, "Genres.json")));
            Assert.True(System.IO.File.Exists(Path.Combine(Repository, "Developers.json")));

            GameData other = games["Unknown Tool"];
            // An unknown title still reaches Complete, so a lookup that finds nothing ends the
            // metadata work rather than leaving it to be retried.
            Assert.Equal((null, null, null, default(DateTime)), (other.Genre, other.Developer, other.FanArtUrl, other.ReleasedDate));
            Assert.True(other.MetadataStatus.HasFlag(MetadataStatus.Complete));
        }
    }
}
