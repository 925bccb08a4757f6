/*
 * Each test drives the viewer's main window through reflection on its private handlers and fields,
 * then checks the graph pane, the data grid, the menus or files on disk. Most tests start from
 * OpenWithGames, whose database holds one team game with players Alpha, Bravo, Charlie and Delta
 * and four free-for-all games of Alpha and Bravo; the expected counts below are traced from that
 * data. A test sets answer before the click that opens a dialog. The Viewer collection keeps these
 * tests from running in parallel with one another, which matters because they share one process,
 * its environment and its current directory.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using ZedGraph;
using static Halo3Statistics.Tests.Helpers;

namespace Halo3Statistics.Tests
{
    /// <summary>The viewer's main window: its database, player, report and menu jobs.</summary>
    [Collection("Viewer")]
    public class ViewerTests : Viewer
    {
        /// <summary>
        /// FreeForAll counts back a day per game from this point, so the four free-for-all games
        /// end here and the team game, set a day later, is the newest game.
        /// </summary>
        static readonly DateTime December = new DateTime(2008, 12, 4, 20, 0, 0);

        /// <summary>Opens the window with an empty database, Friends, in the data folder.</summary>
        void OpenWithEmptyDatabase()
        {
            Directory.CreateDirectory(DataFolder);
            // CleanStats.mdb is read from the current directory, which the Viewer constructor sets
            // to the test binaries' folder.
            File.Copy("CleanStats.mdb", Path.Combine(DataFolder, "Friends.mdb"));
            Open();
        }

        void OpenWithGames()
        {
            Download("Friends", TeamGame + FreeForAll(1000, 4, December), "Alpha");
            Open();
            SelectDatabase("Friends");
            // Index 0 is Alpha, the player the downloader was run for; the report titles asserted
            // below depend on that choice.
            UI(() => Field<ComboBox>("cboPlayers").SelectedIndex = 0);
        }

        GraphPane Pane
        {
            get { return Field<ZedGraphControl>("Graph").GraphPane; }
        }

        [Fact]
        public void StartFillsReportTreeAndListsDatabases()
        {
            OpenWithEmptyDatabase();

            Assert.True(window.Visible);
            // Only the two top-level category nodes are listed here; Report looks one level below
            // them for the reports themselves.
            Assert.Equal(new[] { "All Players", "Player" }, Field<TreeView>("treeReports").Nodes.Cast<TreeNode>().Select(n => n.Text));
            Assert.NotNull(Report("Player:Kill Types").Tag);
            Assert.Equal(new[] { "Friends" }, Field<ToolStripMenuItem>("selectDatabaseToolStripMenuItem").DropDownItems.Cast<ToolStripItem>().Select(i => i.Text));
        }

        [Fact]
        public void NewSelectAndDeleteDatabase()
        {
            OpenWithEmptyDatabase();
            // One lambda serves both dialogs: the input box takes "Mine" and OK, and the delete
            // confirmation has no OK button, so Press falls through to Yes.
            answer = form => Press(form, "OK", "Mine") || Press(form, "Yes");

            Click("newDatabaseToolStripMenuItem_Click");
            Assert.True(File.Exists(Path.Combine(DataFolder, "Mine.mdb")));
            Assert.Equal("Halo 3 Statistics Downloader: Mine", window.Text);

            SelectDatabase("Friends");
            Assert.Equal("Halo 3 Statistics Downloader: Friends", window.Text);
            Assert.True(Field<ToolStripMenuItem>("playersToolStripMenuItem").Enabled);

            Click("deleteDatabaseToolStripMenuItem_Click");
            Assert.False(File.Exists(Path.Combine(DataFolder, "Friends.mdb")));
            Assert.Equal(new[] { "Mine" }, Field<ToolStripMenuItem>("selectDatabaseToolStripMenuItem").DropDownItems.Cast<ToolStripItem>().Select(i => i.Text));
        }

        [Fact]
        public void AddPlayerListsAndSelectsIt()
        {
            OpenWithEmptyDatabase();
            SelectDatabase("Friends");
            // The spaces around the name check that the window trims input before it shows and
            // stores the player.
            string typed = " Alpha ";
            answer = form => Press(form, "OK", typed);

            Click("addToolStripMenuItem_Click");
            ComboBox players = Field<ComboBox>("cboPlayers");
            Assert.Equal("Alpha", players.Text);
            Assert.IsType<DateTime>(Scalar(Path.Combine(DataFolder, "Friends.mdb"), "select LastDownload from Players where Player = ?", "Alpha"));

            // An empty name must add nothing, so the list still holds Alpha alone afterwards.
            typed = "";
            Click("addToolStripMenuItem_Click");
            Assert.Equal(new[] { "Alpha" }, players.Items.Cast<object>().Select(p => p.ToString()));
        }

        [Fact]
        public void EachReportTypeDrawsItsGraphAndFillsTheData()
        {
            OpenWithGames();
            DataGridView data = Field<DataGridView>("Data");

            RunReport("All Players:Kills per Game");
            // One row per player: Alpha, Bravo, Charlie and Delta.
            Assert.Equal(4, data.Rows.Count);
            Assert.Equal(4, ((BarItem)Pane.CurveList.Single()).Points.Count);

            RunReport("Player:Kills over Time");
            // Five rows are Alpha's five games: four free-for-all games and the team game.
            Assert.Equal(5, data.Rows.Count);
            // Curves are split by map; the team game and two free-for-all games are on Guardian,
            // the other two on Foundry.
            Assert.Equal(new[] { "Foundry", "Guardian" }, Pane.CurveList.Select(c => c.Label.Text).OrderBy(l => l));
            // The largest X on any curve must be the team game's date, the newest of the five.
            Assert.Equal(new XDate(2008, 12, 5, 20, 0, 0).XLDate, Pane.CurveList.Max(c => c.Points[c.Points.Count - 1].X));
            Assert.Equal("Alpha Kills over Time", Pane.Title.Text);

            RunReport("Player:Kills by Map");
            Assert.Equal(2, data.Rows.Count);
            // Two rows for the two maps, and each curve has one point per numeric column; the
            // filter test shows one of those columns is Deaths.
            Assert.All(Pane.CurveList, c => Assert.Equal(2, c.Points.Count));

            RunReport("Player:Kill Types");
            Assert.Equal(1, data.Rows.Count);
            Assert.Equal(new[] { "Weapons", "Melee", "Grenades", "Vehicle", "Other" }, Pane.CurveList.OfType<PieItem>().Select(p => p.Label.Text));
        }

        [Fact]
        public void ReportsWithWholeNumbersAndOtherColumnChoicesDraw()
        {
            Directory.CreateDirectory(DataFolder);
            // A report file in the data folder: each entry starts with "-" and lists title, type,
            // column choices and a query whose [nPlayerID] stands for the selected player.
            File.WriteAllText(Path.Combine(DataFolder, "Reports2.txt"), string.Join("\n",
                "-", "Title:All Players: Games Played", "Type:2", "Category:0", "Y1Axis:1",
                "SELECT p.Player, COUNT(*) AS Games FROM PlayerGames pg INNER JOIN Players p ON p.PlayerID = pg.PlayerID GROUP BY p.Player ORDER BY p.Player",
                "-", "Title:Player: Totals by Map", "Type:3", "Category:0", "XAxis:1",
                "SELECT m.MapName, COUNT(*) AS Games, SUM(pg.Kills) AS Kills, SUM(pg.Deaths) AS Deaths",
                "FROM (PlayerGames pg INNER JOIN Games g ON g.GameID = pg.GameID) INNER JOIN Maps m ON m.MapID = g.MapID",
                "WHERE pg.PlayerID = [nPlayerID] GROUP BY m.MapName ORDER BY m.MapName",
                "-", "Title:Player: Totals", "Type:4", "Category:0",
                "SELECT p.Player, SUM(pg.Kills) AS Kills, SUM(pg.Deaths) AS Deaths FROM PlayerGames pg INNER JOIN Players p ON p.PlayerID = pg.PlayerID WHERE pg.PlayerID = [nPlayerID] GROUP BY p.Player",
                "-", "Title:Player: Total Kills", "Type:1", "XAxis:0", "Y1Axis:1",
                "SELECT g.[Date], pg.Kills FROM PlayerGames pg INNER JOIN Games g ON g.GameID = pg.GameID WHERE pg.PlayerID = [nPlayerID] ORDER BY g.[Date]"));
            OpenWithGames();

            RunReport("All Players:Games Played");
            // Sorted by player name the counts are Alpha 5, Bravo 5, Charlie 1 and Delta 1, since
            // only Alpha and Bravo play the four free-for-all games.
            Assert.Equal(new[] { 5.0, 5, 1, 1 }, ((PointPairList)Pane.CurveList.Single().Points).Select(p => p.Y));

            RunReport("Player:Totals by Map");
            // With XAxis:1 the column names Kills and Deaths become the X labels, and each map
            // becomes its own curve.
            Assert.Equal(new[] { "Kills", "Deaths" }, Pane.XAxis.Scale.TextLabels);
            Assert.Equal(new[] { "Foundry", "Guardian" }, Pane.CurveList.Select(c => c.Label.Text));
            Assert.All(Pane.CurveList, c => Assert.Equal(2, c.Points.Count));

            RunReport("Player:Totals");
            Assert.Equal(new[] { "Kills", "Deaths" }, Pane.CurveList.Select(c => c.Label.Text));

            RunReport("Player:Total Kills");
            // Points[4] is the fifth point, Alpha's fifth and last game in date order.
            Assert.Equal(80.0, Pane.CurveList.Single(c => c.Label.Text == "Kills").Points[4].Y);
        }

        [Fact]
        public void CompressTimeSpacesTheGamesEvenly()
        {
            OpenWithGames();
            RunReport("Player:Kills over Time");
            CheckBox compress = Field<CheckBox>("chkTimeCompression");
            Assert.True(compress.Visible);

            UI(() => compress.Checked = true);
            // Checking the box swaps the date axis for an ordinal one and keeps the title;
            // unchecking restores the date axis.
            Assert.Equal(AxisType.Ordinal, Pane.XAxis.Type);
            Assert.Equal("Alpha Kills over Time", Pane.Title.Text);
            UI(() => compress.Checked = false);
            Assert.Equal(AxisType.Date, Pane.XAxis.Type);
        }

        [Fact]
        public void FilterGraphHidesUntickedRowsAndColumns()
        {
            OpenWithGames();
            RunReport("Player:Kills by Map");
            Click("btn_filter_Click");
            // The filter form is read from a private field of the window, and its check lists
            // through Field's owner argument.
            Form filter = Field<Form>("filter");
            Assert.True(filter.Visible);

            CheckedListBox rows = Field<CheckedListBox>("chkRows", filter);
            UI(() => rows.SetItemChecked(rows.Items.IndexOf("Foundry"), false));
            // Unticking Foundry leaves only the Guardian row, so one curve remains.
            Assert.Equal("Guardian", Pane.CurveList.Single().Label.Text);

            CheckedListBox columns = Field<CheckedListBox>("chkColumns", filter);
            UI(() => columns.SetItemChecked(columns.Items.IndexOf("Deaths"), false));
            // Unticking the Deaths column leaves a single point on that remaining curve.
            Assert.Equal(1, Pane.CurveList.Single().Points.Count);
        }

        [Fact]
        public void SortingTheDataReordersTheBars()
        {
            OpenWithGames();
            RunReport("All Players:Kills per Game");
            DataGridView data = Field<DataGridView>("Data");

            // Sorting on column 1 descending puts Charlie first; the assertion below checks that
            // the bars follow the grid's new order.
            UI(() => data.Sort(data.Columns[1], ListSortDirection.Descending));
            Assert.Equal("Charlie", data.Rows[0].Cells[0].Value);
            Assert.Equal(30.0, Pane.CurveList.Single().Points[0].Y);
        }

        [Fact]
        public void GraphToolTipShowsThePointsRow()
        {
            OpenWithGames();
            RunReport("All Players:Kills per Game");
            CurveItem bars = Pane.CurveList.Single();
            // Converts the middle of the first bar, X 1 and half its height, from axis values to
            // pixel coordinates for the fake mouse move.
            System.Drawing.PointF point = Pane.GeneralTransform(1, bars.Points[0].Y / 2, CoordType.AxisXYScale);

            UI(() => typeof(Halo3StatisticsViewer.frmMain).GetMethod("Graph_MouseMoveEvent", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(window, new object[] { Field<ZedGraphControl>("Graph"), new MouseEventArgs(MouseButtons.None, 0, (int)point.X, (int)point.Y, 0) }));
            // The handler records the curve and point index under the mouse, so these fields prove
            // the first bar was hit.
            Assert.Same(bars, Field<CurveItem>("PreviousHoveredCurve"));
            Assert.Equal(0, Field<int>("PreviousHoveredItem"));
        }

        [Fact]
        public void AdvancedMenuShowsAndHidesItsItems()
        {
            Open();
            ToolStripMenuItem advanced = Field<ToolStripMenuItem>("advancedToolStripMenuItem");
            string[] items = { "compactDatabaseToolStripMenuItem", "openInAccessToolStripMenuItem", "purgeDownloadArchiveToolStripMenuItem", "refreshAllToolStripMenuItem", "forceUpdateAllToolStripMenuItem1" };

            UI(() => advanced.Checked = true);
            Assert.Equal("Advanced Menu", advanced.Text);
            Assert.All(items, item => Assert.True(Field<ToolStripMenuItem>(item).Available));
            UI(() => advanced.Checked = false);
            Assert.All(items, item => Assert.False(Field<ToolStripMenuItem>(item).Available));
        }

        [Fact]
        public void PurgeDownloadArchiveEmptiesTheCache()
        {
            OpenWithGames();
            string cache = Path.Combine(DataFolder, "Cache");
            Assert.NotEmpty(Directory.GetDirectories(cache));
            // Yes answers the confirmation, and the Purge form, once it opens, is closed by its
            // own Close button.
            answer = form => Press(form, "Yes") || (form is Halo3StatisticsViewer.Purge && Press(form, "Close"));

            Click("purgeDownloadArchiveToolStripMenuItem_Click");
            Assert.Empty(Directory.GetFileSystemEntries(cache));
        }

        [Fact]
        public void OpenInAccessStartsTheProgramRegisteredForMdb()
        {
            OpenWithGames();
            Click("openInAccessToolStripMenuItem_Click");

            Assert.Contains(Path.Combine(DataFolder, "Friends.mdb"), WaitForLog("access"));
        }

        [Fact]
        public void AboutMenuOpensThePagesAndShowsTheVersion()
        {
            Open();
            string version = null;
            // Every dialog is answered with OK, and version keeps the text of the last one, which
            // is the version message box.
            answer = form => { version = DialogText(form); return Press(form, "OK"); };

            Click("websiteToolStripMenuItem_Click");
            Click("helpForumsToolStripMenuItem_Click");
            Click("versionToolStripMenuItem_Click");
            Assert.Contains("Current version: 1.0.0.0", version);
            // The browser writes lines asynchronously, so the wait is for the last page that was
            // opened; the first page must be in the log by then too.
            string log = WaitForLog("browser.exe", "http://forums.statsviewer.example");
            Assert.Contains("http://www.statsviewer.example/HaloStatTracker/index.htm", log);
        }

        [Fact]
        public void StartShowsNewDownloadWhenTheVersionFileIsNewer()
        {
            TcpListener server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            // A one-shot HTTP server on a free loopback port, run on a background thread so a test
            // that never connects does not hang the process.
            new Thread(() =>
            {
                using (TcpClient client = server.AcceptTcpClient())
                using (NetworkStream stream = client.GetStream())
                {
                    StreamReader reader = new StreamReader(stream);
                    // Reads the request line and headers up to the first empty line before
                    // answering.
                    while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                    byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Length: 9\r\n\r\n9.9.9.9\r\n");
                    stream.Write(reply, 0, reply.Length);
                }
            }) { IsBackground = true }.Start();
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port);

            Open();
            Assert.True(Field<ToolStripMenuItem>("newDownloadAvailableToolStripMenuItem").Available);
            server.Stop();
        }

        /// <summary>What a program that Home holds wrote to its log, once the log holds expected.</summary>
        static string WaitForLog(string program, string expected = "")
        {
            string log = Path.Combine(Home, program + ".log");
            // Polls at most 100 times, 100 ms apart, so it gives up after about ten seconds; with
            // the default empty expected text, any existing log is enough.
            for (int i = 0; i < 100 && !(File.Exists(log) && File.ReadAllText(log).Contains(expected)); i++)
                Thread.Sleep(100);
            // If the log never appeared, this read throws and fails the test.
            return File.ReadAllText(log);
        }
    }
}
