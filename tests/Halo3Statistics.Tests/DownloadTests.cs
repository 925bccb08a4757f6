/*
 * The viewer's download menu commands are run against a local StatsSite server, reached through
 * WebRequest.DefaultWebProxy. Each run first builds Friends.mdb with the command-line downloader,
 * then moves the last-download date back and zeroes some kills. It opens the viewer on a report
 * and clicks a handler, then waits on the Download form until every tile has finished or two
 * minutes have passed. The asserts read the tiles, the Games table and the report grid. The Viewer
 * collection keeps these tests from running in parallel with the others in it, which share the
 * process-wide proxy setting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using Halo3StatisticsViewer;
using Xunit;
using static Halo3Statistics.Tests.Helpers;

namespace Halo3Statistics.Tests
{
    /// <summary>The viewer's Players menu downloads, through the Download form, from the stats-site stand-in.</summary>
    [Collection("Viewer")]
    public class DownloadTests : Viewer
    {
        /// <summary>
        /// The Download form's title when the callback closed it; the tests expect "Finished
        /// Downloading!".
        /// </summary>
        string title;
        Dictionary<string, PlayerSquare> tiles;

        /// <summary>
        /// Opens Friends with a report open and downloads through handler. Friends holds Alpha's and
        /// Bravo's game 1000 with Alpha's kills lost, and both were last downloaded before it; the site
        /// also lists their older game 900.
        /// </summary>
        void Download(string handler, bool advanced, int port)
        {
            // Both players' shared game 1000, dated 5 December, on a site used only to build the
            // database.
            string game = WeaponsAndMedals + FreeForAll(1000, 1, new DateTime(2008, 12, 5, 20, 0, 0));
            RunDownloader(testHome, StartSite(game), "/Database", "Friends", "/Player", "Alpha");
            // December 1 is before game 1000, so a download that stops at the last-download date
            // still fetches it. Alpha's kills are zeroed, which shows whether game 1000 was parsed
            // again. The three values go to the "?" marks in order.
            Query(Path.Combine(DataFolder, "Friends.mdb"), "update Players set LastDownload = ?; update PlayerGames set Kills = ? where PlayerID = ?", new DateTime(2008, 12, 1), 0, 1);
            // A nonzero port is used as it is, which lets the failure test point at a port nobody
            // listens on. Otherwise a second site also lists game 900 of 1 November, older than
            // the last download.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + (port != 0 ? port : StartSite(game + FreeForAll(900, 1, new DateTime(2008, 11, 1, 20, 0, 0)))));
            Open();
            SelectDatabase("Friends");
            UI(() => Field<ComboBox>("cboPlayers").SelectedIndex = 0);
            RunReport("All Players:Kills per Game");
            UI(() => Field<ToolStripMenuItem>("advancedToolStripMenuItem").Checked = advanced);

            DateTime started = DateTime.Now;
            // For a Download form the callback keeps its tiles. It closes the form once the title
            // reads finished and every tile has reallyFinished set, or after two minutes, so a
            // stuck download fails the asserts instead of hanging the run.
            answer = form =>
            {
                if (!(form is Halo3StatisticsViewer.Download))
                    return false;
                tiles = Field<Dictionary<string, PlayerSquare>>("Players", form);
                bool done = form.Text == "Finished Downloading!" && tiles.Values.All(t => t.reallyFinished);
                if (done || DateTime.Now - started > TimeSpan.FromMinutes(2))
                {
                    title = form.Text;
                    form.Close();
                }
                return true;
            };
            Click(handler);
        }

        /// <summary>Latest Only stops at the last download, Check All goes on to game 900, Force Update also parses game 1000 again.</summary>
        [Theory]
        [InlineData("downloadCurrentToolStripMenuItem_Click", false, "Alpha", 0.0)]
        [InlineData("latestOnlyToolStripMenuItem_Click", true, "Alpha", 0.0)]
        [InlineData("refreshAllToolStripMenuItem_Click", true, "Alpha", 7.5)]
        [InlineData("forceUpdateAllToolStripMenuItem_Click", true, "Alpha", 15.0)]
        [InlineData("downloadAllToolStripMenuItem_Click", false, "Alpha,Bravo", 0.0)]
        [InlineData("latestOnlyToolStripMenuItem1_Click", true, "Alpha,Bravo", 0.0)]
        [InlineData("refreshAllToolStripMenuItem1_Click", true, "Alpha,Bravo", 7.5)]
        [InlineData("forceUpdateAllToolStripMenuItem1_Click", true, "Alpha,Bravo", 15.0)]
        public void DownloadPlayers(string handler, bool advanced, string players, double alphaKillsPerGame)
        {
            // Port 0 starts the site that also lists game 900.
            Download(handler, advanced, 0);

            Assert.Equal("Finished Downloading!", title);
            // One tile per downloaded player in the order given, then the "Errored Games" tile.
            Assert.Equal(players.Split(',').Concat(new[] { "Errored Games" }), tiles.Keys);
            Assert.All(tiles.Values, t => Assert.False(t.PlayerError));
            // Game 900 is stored only by the runs that reach it. Those are exactly the cases with
            // a nonzero expected average, so two games have ErrorCount 0 there and one elsewhere.
            Assert.Equal(alphaKillsPerGame > 0 ? 2L : 1L, Scalar(Path.Combine(DataFolder, "Friends.mdb"), "select count(*) from Games where ErrorCount = ?", 0));
            DataGridViewRow alpha = Field<DataGridView>("Data").Rows[0];
            // In the 7.5 cases game 1000 keeps its zeroed kills and game 900 adds 15, so (0 + 15)
            // / 2. Force Update restores game 1000 as well, giving (15 + 15) / 2 = 15. In the 0.0
            // cases only the zeroed game 1000 counts.
            Assert.Equal(new object[] { "Alpha", alphaKillsPerGame }, new[] { alpha.Cells[0].Value, alpha.Cells[1].Value });
        }

        [Fact]
        public void PlayerWhoseDownloadFailedEndsRed()
        {
            // Nothing listens on the port: every request of the viewer's fails.
            System.Net.Sockets.TcpListener closed = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            int port = ((IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();
            // The database is still built from a working site inside Download; only the viewer's
            // requests go to the closed port.
            Download("downloadCurrentToolStripMenuItem_Click", false, port);

            Assert.Equal("Finished Downloading!", title);
            Assert.True(tiles["Alpha"].PlayerError);
            // The player's tile turns to an error, but the "Errored Games" tile does not.
            Assert.False(tiles["Errored Games"].PlayerError);
        }
    }
}
