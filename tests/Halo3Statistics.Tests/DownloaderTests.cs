/*
 * Each test runs the downloader with real command-line switches in a fresh home folder. The games
 * come from a local StatsSite server filled from the Helpers' text pieces. The test then checks
 * Friends.mdb, the page cache, Errors.txt or the printed output. Several tests run the downloader
 * twice against different site data to check what a later run keeps or fetches again.
 */
extern alias downloader;
using System;
using System.IO;
using System.Linq;
using Xunit;
using static Halo3Statistics.Tests.Helpers;
using OleDbConnection = downloader::System.Data.OleDb.OleDbConnection;

namespace Halo3Statistics.Tests
{
    /// <summary>The command-line downloader, run as a user runs it, against the stats-site stand-in.</summary>
    public class DownloaderTests
    {
        /// <summary>
        /// The date given to generated games.
        /// </summary>
        static readonly DateTime December = new DateTime(2008, 12, 4, 20, 0, 0);

        [Fact]
        public void UsageAndInvalidCommandLines()
        {
            string home = NewFolder();
            // Port 0: these command lines are expected to stop before any request is made.
            string usage = RunDownloader(home, 0);
            Assert.Contains("/Database [Database]  The name of the database to populate.", usage);
            Assert.Contains("Invalid command line: You must specify a database.", usage);
            Assert.Contains("Invalid command line: You must specify a database.", RunDownloader(home, 0, "/Player", "Alpha"));
            Assert.Contains("Invalid command line: You must specify either a game, or a player, to download.", RunDownloader(home, 0, "/Database", "Friends"));
            // "/Database" is the last argument, so it has no value.
            Assert.Contains("Invalid command line: A switch is missing its value.", RunDownloader(home, 0, "/Player", "Alpha", "/Database"));
            // "last" is not a number, so "/Game" fails.
            Assert.Contains("Invalid command line: A number is not valid.", RunDownloader(home, 0, "/Database", "Friends", "/Game", "last"));
        }

        [Fact]
        public void PlayerJobStoresEveryPageOfGames()
        {
            string home = NewFolder();
            // The team game and 26 free-for-all games make 27. At 25 a page the site shows (27 +
            // 24) / 25 = 2 pages of Alpha's games, so storing all 27 needs the second page.
            int port = StartSite(WeaponsAndMedals + TeamGame + FreeForAll(1000, 26, December));
            RunDownloader(home, port, "/Database", "Friends", "/Player", "Alpha");

            string db = Path.Combine(DataFolder(home), "Friends.mdb");
            // A set GameTypeID shows that the game's page was parsed, not only its row added.
            Assert.Equal(27L, Scalar(db, "select count(*) from Games where ErrorCount = ? and GameTypeID is not null", 0));
            foreach (object[] game in Query(db, "select GameID from Games"))
                Assert.True(File.Exists(Path.Combine(DataFolder(home), "Cache", ((int)game[0] % 100).ToString(), game[0].ToString(), "html.zip")));
            // Alpha is second on the winning team and gets the team's rank; Bravo is first on the losing one.
            object[] alpha = Query(db, "select Win, Rank, Kills, Contribution, Skill from PlayerGames join Players using (PlayerID) where GameID = ? and Player = ?", 500, "Alpha")[0];
            // Win 1, rank 1 and 20 kills.
            Assert.Equal(new object[] { 1, 1, 20 }, alpha.Take(3));
            Assert.True((double)alpha[3] > 0 && (double)alpha[4] > 0);
            // A loss is stored as Win -1.
            Assert.Equal(new object[] { -1, 2 }, Query(db, "select Win, Rank from PlayerGames join Players using (PlayerID) where GameID = ? and Player = ?", 500, "Bravo")[0]);
            Assert.Equal(6, Scalar(db, "select MedalCount from GameMedals join Medals using (MedalID) where GameID = ? and PlayerID = ? and MedalName = ?", 500, 1, "Headshot"));
            Assert.Equal(new object[] { 20, true }, Query(db, "select KillCount, WasDestruction from GameKills join Weapons using (WeaponID) where GameID = ? and PlayerID = ? and WeaponName = ?", 500, 1, "Battle Rifle")[0]);
            Assert.Equal(12, Scalar(db, "select Kills from GamePvP join Players on OpponentID = Players.PlayerID where GameID = ? and GamePvP.PlayerID = ? and Player = ?", 500, 1, "Bravo"));
            Assert.Equal(20, Scalar(db, "select FieldStatValue from GameFieldStats join FieldStats using (FieldStatID) where GameID = ? and PlayerID = ? and FieldStatName = ?", 500, 1, "Kills"));
            Assert.IsType<DateTime>(Scalar(db, "select LastDownload from Players where Player = ?", "Alpha"));

            // A second run over data that is already stored is expected not to print "Finished
            // Player".
            Assert.DoesNotContain("Finished Player", RunDownloader(home, port, "/Database", "Friends", "/Player", "Alpha"));
        }

        [Fact]
        public void GameJobStoresThatGame()
        {
            string home = NewFolder();
            // The page's first 2048 bytes end inside the "è" of the double kill's description.
            string doubleKill = "Tuer deux adversaires en moins de quatre secondes, l'un après l'autre, sans être tué soi-même entre la première élimination et la deuxième";
            // Both medal descriptions are given non-ASCII French text. The site sends its pages as
            // UTF-8, so these characters take more than one byte each.
            string medals = WeaponsAndMedals.Replace("A kill by a headshot", "Tuer un adversaire d'une seule balle dans la tête, avec n'importe quelle arme de précision").Replace("Two kills at once", doubleKill);
            int port = StartSite(medals + TeamGame + FreeForAll(1000, 2, December));
            RunDownloader(home, port, "/Database", "Friends", "/Game", "500");

            string db = Path.Combine(DataFolder(home), "Friends.mdb");
            Assert.Equal(new object[] { 500, 0 }, Query(db, "select GameID, ErrorCount from Games").Single());
            Assert.Equal(4L, Scalar(db, "select count(*) from PlayerGames where GameID = ?", 500));
            // The description must come back whole, so the bytes split at 2048 have to be decoded
            // together.
            Assert.Equal(doubleKill, Scalar(db, "select Description from Medals where MedalName = ?", "Double Kill"));
        }

        [Fact]
        public void GameWithOnePlayersRowLeftIsStoredInFull()
        {
            string home = NewFolder();
            // The page is missing, so the game keeps its placeholder row.
            RunDownloader(home, StartSite(WeaponsAndMedals + TeamGame.Replace("Kills|Assists", "Kills|Assists|missing")), "/Database", "Friends", "/Game", "500");
            string db = Path.Combine(DataFolder(home), "Friends.mdb");
            // A single leftover PlayerGames row for Alpha with 0 kills, as a half-stored game
            // would have.
            Query(db, "insert into Players (Player) values (?); insert into PlayerGames (GameID, PlayerID, Kills) values (?, 1, ?)", "Alpha", 500, 0);

            RunDownloader(home, StartSite(WeaponsAndMedals + TeamGame), "/Database", "Friends", "/Game", "500");
            // After a run against the full page, all four players have kills above 0, Alpha's
            // leftover row among them, and that row's contribution is set.
            Assert.Equal(4L, Scalar(db, "select count(*) from PlayerGames where GameID = ? and Kills > ?", 500, 0));
            Assert.True((double)Scalar(db, "select Contribution from PlayerGames where PlayerID = ?", 1) > 0);
        }

        [Fact]
        public void ForceUpdateParsesCachedPagesAgain()
        {
            string home = NewFolder();
            RunDownloader(home, StartSite(WeaponsAndMedals + TeamGame), "/Database", "Friends", "/Player", "Alpha");
            string db = Path.Combine(DataFolder(home), "Friends.mdb");
            // Zeroed values show whether the next run writes the game again.
            Query(db, "update PlayerGames set Kills = ?; update Games set Duration = ?", 0, 0);

            // The site no longer has the game's page: only the cache does.
            int port = StartSite(WeaponsAndMedals + TeamGame.Replace("Kills|Assists", "Kills|Assists|missing"));
            // The site now answers the game with 404, so the duration of 720 and the 20 kills
            // below can only come from the cached page.
            RunDownloader(home, port, "/Database", "Friends", "/Player", "Alpha", "/ForceUpdate");

            Assert.Equal(new object[] { 720, 0 }, Query(db, "select Duration, ErrorCount from Games").Single());
            Assert.Equal(20, Scalar(db, "select Kills from PlayerGames join Players using (PlayerID) where Player = ?", "Alpha"));
        }

        [Fact]
        public void CheckAllChecksGamesOlderThanLastDownload()
        {
            string home = NewFolder();
            string games = WeaponsAndMedals + FreeForAll(1000, 2, December);
            RunDownloader(home, StartSite(games), "/Database", "Friends", "/Player", "Alpha");

            // A game older than the last download shows up in the player's list.
            int port = StartSite(games + FreeForAll(900, 1, December.AddMonths(-1)));
            RunDownloader(home, port, "/Database", "Friends", "/Player", "Alpha");
            string db = Path.Combine(DataFolder(home), "Friends.mdb");
            // A plain run stops at the last download and does not add game 900.
            Assert.Equal(0L, Scalar(db, "select count(*) from Games where GameID = ?", 900));

            RunDownloader(home, port, "/Database", "Friends", "/Player", "Alpha", "/CheckAll");
            // With /CheckAll the older game is stored and ends with ErrorCount 0.
            Assert.Equal(0, Scalar(db, "select ErrorCount from Games where GameID = ?", 900));
        }

        [Fact]
        public void TwoThreadsStoreEveryGame()
        {
            string home = NewFolder();
            // Six games split over two download threads.
            RunDownloader(home, StartSite(WeaponsAndMedals + FreeForAll(1000, 6, December)), "/Database", "Friends", "/Player", "Alpha", "/ThreadCount", "2");

            Assert.Equal(6L, Scalar(Path.Combine(DataFolder(home), "Friends.mdb"), "select count(*) from Games where ErrorCount = ?", 0));
        }

        [Fact]
        public void MissingAndDisabledPagesStayErrored()
        {
            string home = NewFolder();
            // The extra suffixes give game 1001 the "missing" marker and game 1002 the "disabled"
            // marker. The site answers the first with 404, and the second with a page that holds
            // only the disabled-statistics panel.
            int port = StartSite(WeaponsAndMedals + FreeForAll(1000, 1, December) + FreeForAll(1001, 1, December, "|missing") + FreeForAll(1002, 1, December, "|disabled"));
            Assert.Contains("Page not valid for game 1002", RunDownloader(home, port, "/Database", "Friends", "/Player", "Alpha"));

            // The 404 game is logged to Errors.txt as a download error, while the disabled game is
            // reported on the console.
            Assert.Contains("Error while downloading web page for game 1001", File.ReadAllText(Path.Combine(DataFolder(home), "Errors.txt")));
            // The connection goes through the downloader's own OleDb classes, so that its
            // DatabaseHelper can be called directly.
            using (OleDbConnection connection = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + Path.Combine(DataFolder(home), "Friends.mdb") + ";"))
            {
                connection.Open();
                // Only the two games that failed are still listed as errors; game 1000 is not.
                Assert.Equal(new[] { 1001, 1002 }, new Halo3StastisticsDownloader.DatabaseHelper(connection).GameErrors().OrderBy(g => g));
            }
        }
    }
}
