/*
 * Main window of a statistics viewer that keeps per-user Jet databases and report definition files
 * under a local application-data folder, lets the user pick a database and player, and draws the
 * selected report both as a ZedGraph chart and in a data grid. On load it refreshes the data
 * folder from the program folder, fills the database menu and report tree, and starts two file
 * watchers so edited report files are copied over and the tree is rebuilt. One shared
 * OleDbConnection serves every query; ChangeDatabase opens it, while compaction, deletion and
 * closing the form close it. Almost every user action ends in RunReport, which reads the selected
 * tree node's Report, substitutes the current player, and hands the reader to ReportPrep for the
 * chart and grid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using ZedGraph;
using System.Data.OleDb;
using System.IO;
using Halo3StastisticsDownloader;
using System.Reflection;
using Microsoft.VisualBasic;
using System.Runtime.InteropServices;

namespace Halo3StatisticsViewer
{
    public partial class frmMain : Form
    {
        /// <summary>
        /// Win32 shell call that looks up the program registered for a file extension and verb,
        /// writing its path into sOut; pcchOut carries the buffer size in and the written length
        /// out.
        /// </summary>
        [DllImport("shlwapi.dll")]
        extern static uint AssocQueryString(uint uFlags, uint uStr, StringBuilder sAssoc, StringBuilder sExtra, StringBuilder sOut, ref uint pcchOut);
        /// <summary>
        /// Set once in Form1_Load when a program is registered to open .mdb files; it decides
        /// whether the advanced menu shows the "Open in Microsoft Access" item.
        /// </summary>
        bool AccessInstalled = false;

        public frmMain()
        {
            // Only builds the controls; folders, databases, reports and watchers are set up later
            // in Form1_Load.
            InitializeComponent();
        }

        /// <summary>
        /// Working folder for databases, report files, the cache and the error log; created on
        /// first load if missing.
        /// </summary>
        string DatabasePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Halo3Stats");
        /// <summary>
        /// Name of the open database without folder or ".mdb"; used to build file paths for
        /// compaction, deletion and downloads.
        /// </summary>
        string CurrentDatabase = "";
        /// <summary>
        /// Single connection shared by every query in the form; null until a database is first
        /// chosen.
        /// </summary>
        OleDbConnection Connection;
        /// <summary>
        /// Filter window created in Form1_Load; RunReport passes it to ReportPrep, and resize and
        /// move handlers keep it positioned beside the form.
        /// </summary>
        Filter filter;
        private void Form1_Load(object sender, EventArgs e)
        {
            if (!Directory.Exists(DatabasePath))
            {
                Directory.CreateDirectory(DatabasePath);
            }
            // Each .txt file in the program folder is copied into the data folder when missing
            // there, or when the program-folder copy has a later write time, so shipped report
            // files replace older ones but a newer file in the data folder is left alone.
            foreach (string InputFile in Directory.GetFiles(Environment.CurrentDirectory,"*.txt"))
            {
                FileInfo localFile = new FileInfo(InputFile);
                if (!File.Exists(Path.Combine(DatabasePath, localFile.Name)))
                {
                    File.Copy(InputFile, Path.Combine(DatabasePath, localFile.Name));
                }
                else
                {
                    if (localFile.LastWriteTime.CompareTo(new FileInfo(Path.Combine(DatabasePath, localFile.Name)).LastWriteTime) > 0)
                    {
                        File.Copy(InputFile, Path.Combine(DatabasePath, localFile.Name),true);
                    }
                }
            }
            // CleanStats.mdb is the empty template that new databases are copied from; it is
            // refreshed by the same newer-wins rule as the report files.
            if (!File.Exists(Path.Combine(DatabasePath, "CleanStats.mdb")))
            {
                File.Copy(Path.Combine(Environment.CurrentDirectory, "CleanStats.mdb"), Path.Combine(DatabasePath, "CleanStats.mdb"),true);
            }
            else
            {
                if (new FileInfo(Path.Combine(Environment.CurrentDirectory, "CleanStats.mdb")).LastWriteTime.CompareTo(new FileInfo(Path.Combine(DatabasePath, "CleanStats.mdb")).LastWriteTime)>0)
                {
                    File.Copy(Path.Combine(Environment.CurrentDirectory, "CleanStats.mdb"), Path.Combine(DatabasePath, "CleanStats.mdb"), true);
                }
            }

            // The database list must exist before anything else, since the "Select Database"
            // handler offers to create a database when this list is empty.
            PopulateDatabaseDropdown();
            {
                StringBuilder ExePath = new StringBuilder(512, 512);
                uint Count = 512;

                // Asks which program opens .mdb files with the "open" verb; an empty result means
                // none is registered and the Access menu item stays hidden.
                AssocQueryString(0, 2, new StringBuilder(".mdb"), new StringBuilder("open"), ExePath, ref Count);

                if (ExePath.Length > 0)
                {
                    AccessInstalled = true;
                }
                // The report tree is filled before any database is opened, so picking a database
                // can run the already-selected report.
                PopulateReports();
                CheckLatestVersion();
                // The filter window needs this form as owner and is positioned at once so it
                // starts next to the main window.
                filter = new Filter(this);
                filter.Position();

                // Watches the program folder for new or resized report files; each hit is copied
                // into the data folder, which in turn trips the second watcher.
                fsw_PF = new FileSystemWatcher(Environment.CurrentDirectory, "Report*.txt");
                fsw_PF.Changed += new FileSystemEventHandler(ReportsChangedPF);
                fsw_PF.Created += new FileSystemEventHandler(ReportsChangedPF);
                fsw_PF.NotifyFilter = NotifyFilters.FileName | NotifyFilters.Size;

                // Watches the data folder itself; its handler rebuilds the report tree when a
                // report file there changes.
                fsw_AppData = new FileSystemWatcher(DatabasePath, "Report*.txt");
                fsw_AppData.Changed += new FileSystemEventHandler(ReportsChangedAppData);
                fsw_AppData.Created += new FileSystemEventHandler(ReportsChangedAppData);
                fsw_AppData.NotifyFilter = NotifyFilters.FileName | NotifyFilters.Size;

                // Events are enabled only after both handlers and filters are set, so no change is
                // raised into a half-configured watcher.
                fsw_PF.EnableRaisingEvents = true;
                fsw_AppData.EnableRaisingEvents = true;
            }
        }

        FileSystemWatcher fsw_PF;
        FileSystemWatcher fsw_AppData;

        /// <summary>
        /// Runs on a watcher thread rather than the UI thread; it only copies the file and leaves
        /// the tree refresh to the data-folder watcher.
        /// </summary>
        void ReportsChangedPF(Object source, FileSystemEventArgs e)
        {
            // The copy overwrites the file. A source still locked by its writer is skipped here,
            // since an exception on the watcher's thread would end the application.
            try
            {
                File.Copy(e.FullPath, Path.Combine(DatabasePath, e.Name), true);
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// Also runs on a watcher thread; PopulateReports marshals itself onto the UI thread. Only
        /// Changed events rebuild the tree, so a bare Created event does not.
        /// </summary>
        void ReportsChangedAppData(Object source, FileSystemEventArgs e)
        {
            System.Console.WriteLine(e.ChangeType + e.FullPath);
            if (e.ChangeType == WatcherChangeTypes.Changed)
            {
                PopulateReports();
            }
        }

        private void CheckLatestVersion()
        {
            try
            {
                String version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                System.Net.HttpWebRequest wr = null;
                try
                {
                    wr = System.Net.WebRequest.Create("http://www.statsviewer.example/HaloStatTracker/H3Tracker/LatestH3VersionUI.txt") as System.Net.HttpWebRequest;
                }
                catch { }
                // Keeps the window painting while the request object is being set up, since this
                // runs on the UI thread during load.
                Application.DoEvents();
                if (wr == null)
                {
                    return;
                }
                // The referer carries the running version, so the server side can see which
                // version made the check.
                wr.Referer = "http://www.google.com/search?hl=en&q=currentVersion-" + version;
                StreamReader s = new StreamReader(wr.GetResponse().GetResponseStream());
                Application.DoEvents();
                String webVersion = s.ReadLine();
                s.Close();

                //If the webVersion is shorter than the compare OR it equals it,
                //don't do anything. However -- if it's longer than the compare...
                //(This is the actual check)
                if ((webVersion.Length > 0) && (webVersion != version) && (new Version(webVersion) > new Version(version)))
                {
                    newDownloadAvailableToolStripMenuItem.Visible = true;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Signature used to re-enter PopulateReports on the UI thread when a file watcher calls
        /// it.
        /// </summary>
        public delegate void PopulateReportsDelegate();

        /// <summary>
        /// Rebuilds the report tree from every Report*.txt file in the data folder and then
        /// reselects the report that was selected before, by name, which also reruns it.
        /// </summary>
        private void PopulateReports()
        {
            // File watcher callbacks arrive on another thread; the call is re-sent through Invoke
            // and this thread returns, so the tree is only touched on the UI thread.
            if (treeReports.InvokeRequired)
            {
                Invoke(new PopulateReportsDelegate(PopulateReports));
                return;
            }
            // Pauses for about 100 ms in ten short steps while still pumping messages, before the
            // folder is read.
            for (int i = 0; i < 10; i++)
            {
                System.Threading.Thread.Sleep(10);
                Application.DoEvents() ;
            }
            // The selected report's name is saved before the tree is cleared, because clearing
            // discards the node and its Tag.
            string Selected = "";
            if ((treeReports.SelectedNode != null) && (treeReports.SelectedNode.Tag != null))
            {
                Selected = ((Report)treeReports.SelectedNode.Tag).Name;
            }

            treeReports.Nodes.Clear();
            
            // File format: a line holding only "-" starts a new report block; "Key:value" lines
            // set fields; any other line is appended to the report's SQL with a trailing space. A
            // block's report is added to the tree when the next "-" is seen, and the last block
            // after the file ends.
            foreach (string FileName in Directory.GetFiles(DatabasePath, "Report*.txt"))
            {
                StreamReader sr = null;
                try
                {
                    sr = File.OpenText(FileName);
                    string Line = sr.ReadLine();
                    bool bInHeader = false;
                    Report NewReport = null;
                    while (Line != null)
                    {
                        // Lines are compared trimmed, so a "-" with trailing spaces is still a
                        // separator.
                        Line = Line.Trim();
                        // Every block must open with this separator, since NewReport stays null
                        // until one has been read and the first field line would then fail.
                        if (Line == "-")
                        {
                            bInHeader = true;
                            Line = sr.ReadLine();
                            continue;
                        }
                        if (bInHeader)
                        {
                            if (NewReport != null)
                            {
                                AddNode(NewReport);
                            }
                            NewReport = new Report();
                            bInHeader = false;
                        }
                        if (Line.StartsWith("Title:"))
                        {
                            NewReport.Name = Line.Replace("Title:", "");
                        }
                        else if (Line.StartsWith("XAxis:"))
                        {
                            NewReport.XAxis = int.Parse(Line.Replace("XAxis:", ""));
                        }
                        else if (Line.StartsWith("Y1Axis:"))
                        {
                            NewReport.Y1Axis = int.Parse(Line.Replace("Y1Axis:", ""));
                        }
                        else if (Line.StartsWith("Y2Axis:"))
                        {
                            NewReport.Y2Axis = int.Parse(Line.Replace("Y2Axis:", ""));
                        }
                        else if (Line.StartsWith("Category:"))
                        {
                            NewReport.Category = int.Parse(Line.Replace("Category:", ""));
                        }
                        else if (Line.StartsWith("Label:"))
                        {
                            NewReport.Label = int.Parse(Line.Replace("Label:", ""));
                        }
                        else if (Line.StartsWith("Y1AxisMin:"))
                        {
                            NewReport.Y1AxisMin = int.Parse(Line.Replace("Y1AxisMin:", ""));
                        }
                        else if (Line.StartsWith("Y1AxisMax:"))
                        {
                            NewReport.Y1AxisMax = int.Parse(Line.Replace("Y1AxisMax:", ""));
                        }
                        else if (Line.StartsWith("X2AxisCross:"))
                        {
                            NewReport.X2AxisCross = int.Parse(Line.Replace("X2AxisCross:", ""));
                        }
                        else if (Line.StartsWith("Y1AxisCross:"))
                        {
                            NewReport.Y1AxisCross = int.Parse(Line.Replace("Y1AxisCross:", ""));
                        }
                        else if (Line.StartsWith("Type:"))
                        {
                            NewReport.Type = (ReportTypes)int.Parse(Line.Replace("Type:", ""));
                        }
                        else if (Line.StartsWith("XAxisLabel:"))
                        {
                            // A literal backslash-n in the label text becomes a real line break,
                            // so axis titles can span two lines.
                            NewReport.XAxisLabel = Line.Replace("XAxisLabel:", "").Trim().Replace("\\n", "\n");
                        }
                        else if (Line.StartsWith("Y1AxisLabel:"))
                        {
                            NewReport.Y1AxisLabel = Line.Replace("Y1AxisLabel:", "").Trim().Replace("\\n", "\n");
                        }
                        else if (Line.StartsWith("ShowSymbols:"))
                        {
                            // Any non-zero number turns symbols on; only 0 turns them off.
                            NewReport.ShowSymbols = ((int.Parse(Line.Replace("ShowSymbols:","")) == 0) ? false : true);
                        }
                        else if (Line.StartsWith("Ignore:"))
                        {
                            // Comma-separated integers, for example "Ignore:1,3" gives the list
                            // [1, 3]; any non-numeric entry throws and the file is reported
                            // through HandleError.
                            Line = Line.Replace("Ignore:", "");
                            NewReport.Ignore = new List<int>();
                            foreach (string s in Line.Split(new char[] { ',' }))
                            {
                                NewReport.Ignore.Add(int.Parse(s));
                            }
                        }
                        else
                        {
                            // Lines not matching a known key build the query; splitting SQL across
                            // lines works because each line is joined with a space.
                            NewReport.SQL += Line + " ";
                        }
                        Line = sr.ReadLine();
                    }
                    AddNode(NewReport);
                }
                catch (Exception ex)
                {
                    // A bad file is reported and skipped; reports already added from that file
                    // remain in the tree, and the next file is still read.
                    HandleError("An error occurred reading Reports file: \n" + FileName, ex);
                }
                finally
                {
                    if (sr!=null)
                    {
                        sr.Close();
                    }
                    // Sorted after each file so the tree stays in alphabetical order whichever
                    // file a report came from.
                    treeReports.Sort();
                }
            }
            foreach (TreeNode t in treeReports.Nodes)
            {
                SelectReport(t,Selected);
            }
        }

        /// <summary>
        /// Depth-first search for the node whose Report has the given name; when found it is
        /// selected and run, and that branch stops. An empty name, as after a first load, does
        /// nothing.
        /// </summary>
        private void SelectReport(TreeNode Parent, string ReportName)
        {
            if (ReportName.Length == 0)
            {
                return;
            }
            if ((Parent.Tag!=null) && (((Report)Parent.Tag).Name == ReportName))
            {
                // Setting SelectedNode in code raises AfterSelect with an Unknown action, which
                // treeReports_AfterSelect ignores, so the report is run here instead.
                treeReports.SelectedNode = Parent;
                RunReport();
                return;
            }
            foreach (TreeNode t in Parent.Nodes)
            {
                SelectReport(t, ReportName);
            }
        }

        /// <summary>
        /// Places a report in the tree by its colon-separated name: "Player:Kills:Per Game" walks
        /// or creates the nodes "Player", "Kills" and "Per Game" and tags the last one with the
        /// report. Two reports with the same path share one node, and the later one's Tag wins.
        /// </summary>
        private void AddNode(Report r)
        {
            TreeNode t = new TreeNode(r.Name.Substring(r.Name.LastIndexOf(":") + 1));
            t.Tag = r;
            TreeNode CurrentParent = null;
            foreach (string NodeName in r.Name.Split(new char[] { ':' }))
            {
                CurrentParent = AddNode(NodeName.Trim(), CurrentParent);
            }
            CurrentParent.Tag = r;
        }

        /// <summary>
        /// Returns the child of Parent, or the root when Parent is null, whose key is NodeName,
        /// creating it with that key and text when absent, so repeated path segments reuse one
        /// node.
        /// </summary>
        private TreeNode AddNode(string NodeName, TreeNode Parent)
        {
            TreeNodeCollection tnc = null;
            if (Parent == null)
            {
                tnc = treeReports.Nodes;
            }
            else
            {
                tnc = Parent.Nodes;
            }
            if (!tnc.ContainsKey(NodeName))
            {
                tnc.Add(NodeName, NodeName);
            }
            return tnc[NodeName];
        }

        private void MainMenu_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
        }

        /// <summary>
        /// Shared by the parent "Select Database" item and each database sub-item, told apart by
        /// the clicked item's text. Clicking the parent with no databases listed starts the
        /// new-database prompt instead.
        /// </summary>
        private void selectDatabaseToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string Val = ((ToolStripMenuItem)sender).Text;
            if (Val != "Select Database")
            {
                ChangeDatabase(Val);
            }
            else if (selectDatabaseToolStripMenuItem.DropDownItems.Count == 0)
            {
                newDatabaseToolStripMenuItem_Click(sender, e);
            }
        }

        /// <summary>
        /// Switches the shared connection to the named database and refills the player list from
        /// players that have a LastDownload date. An empty name closes the connection and leaves
        /// database-dependent menus disabled.
        /// </summary>
        private void ChangeDatabase(string Database)
        {
            // Menus are disabled and players cleared first, so a failed open leaves the form in
            // the no-database state.
            downloadCurrentToolStripMenuItem.Enabled = false;
            playersToolStripMenuItem.Enabled = false;
            openInAccessToolStripMenuItem.Enabled = false;
            compactDatabaseToolStripMenuItem.Enabled = false;
            deleteDatabaseToolStripMenuItem.Enabled = false;
            cboPlayers.Items.Clear();
            try
            {
                if (Connection != null)
                {
                    if (Connection.State != ConnectionState.Closed)
                    {
                        Connection.Close();
                    }
                }
                if (Database != String.Empty)
                {
                    // The name is joined to the data folder and given the .mdb extension, so "Clan
                    // Stats" opens the file "Clan Stats.mdb" there.
                    Connection = new System.Data.OleDb.OleDbConnection(
                        String.Format("Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0}.mdb;", Path.Combine(DatabasePath, Database)));
                    Connection.Open();
                    CurrentDatabase = Database;
                    OleDbCommand c = new OleDbCommand("Select PlayerID, Player from Players where LastDownload is not null order by Player", Connection);
                    OleDbDataReader dr = c.ExecuteReader();
                    while (dr.Read())
                    {
                        cboPlayers.Items.Add(new Player(dr.GetString(1), dr.GetInt32(0)));
                    }
                    dr.Close();
                    playersToolStripMenuItem.Enabled = true;
                    openInAccessToolStripMenuItem.Enabled = true;
                    compactDatabaseToolStripMenuItem.Enabled = true;
                    deleteDatabaseToolStripMenuItem.Enabled = true;

                    // Integer division gives whole megabytes, so the prompt appears only above
                    // 1024 MB; for example 1,074,790,400 bytes is 1025 MB and prompts, while
                    // exactly 1024 MB does not.
                    if ((new FileInfo(Path.Combine(DatabasePath, CurrentDatabase + ".mdb")).Length / 1024 / 1024 > 1024) &&
                        (MessageBox.Show("This database is getting quite large. Would you like to compress it?", "Large database", MessageBoxButtons.YesNo) == DialogResult.Yes))
                    {
                        CompactDatabase(true);
                    }
                }
                // Reruns the selected report against the new database; with no connection it
                // returns at once.
                RunReport();
            }
            catch (Exception ex)
            {
                HandleError("An error occurred opening this database.", ex);
                // Cleared so the title below shows no database after a failed open.
                Database = "";
            }
            this.Text = "Halo 3 Statistics Downloader: " + Database;
        }

        /// <summary>
        /// Closes the shared connection when the form closes, leaving the database file unlocked.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (Connection != null)
            {
                if (Connection.State != ConnectionState.Closed)
                {
                    Connection.Close();
                }
            }
        }

        private void RunReport()
        {
            RunReport(true);
        }

        /// <summary>
        /// Runs the selected report. FullRefresh true executes the full query, rebuilds columns and
        /// curves and refills the filter; false reads only the schema and lets ReportPrep redraw
        /// from data it already holds, which the time-compression toggle and grid sorting use.
        /// </summary>
        public void RunReport(bool FullRefresh)
        {
            // Nothing to run without a report node that carries a Report and an open connection.
            if ((treeReports.SelectedNode == null) || (treeReports.SelectedNode.Tag == null) || (Connection == null) || (Connection.State == ConnectionState.Closed))
            {
                return;
            }
            try
            {
                this.Cursor = Cursors.WaitCursor;
                // Player reports need a selected player with a real PlayerID; reports under a
                // top-level node whose path starts with "All Players", in any case, run without
                // one.
                if ((cboPlayers.Text.Length > 0 && ((Player)cboPlayers.SelectedItem).PlayerID != -1) ||
                    (treeReports.SelectedNode.FullPath.ToUpper().StartsWith("ALL PLAYERS")))
                {
                    Report r = ((Report)treeReports.SelectedNode.Tag); 
                    OleDbCommand c = null;
                    OleDbDataReader dr = null;
                    // ReportPrep picks the handler for the report type and is bound to the grid,
                    // the graph pane and the filter window it fills.
                    ReportPrep rp = ReportPrep.Handler(r, Data, Graph.GraphPane, filter);
                    if (cboPlayers.Text.Length > 0)
                    {
                        // The player is inserted by plain text replacement of the [nPlayerID]
                        // token in the report SQL.
                        c = new OleDbCommand(r.SQL.Replace("[nPlayerID]", ((Player)cboPlayers.SelectedItem).PlayerID.ToString()), Connection);
                    }
                    else
                    {
                        c = new OleDbCommand(r.SQL, Connection);
                    }

                    if (FullRefresh)
                    {
                        dr = c.ExecuteReader();
                    }
                    else
                    {
                        dr = c.ExecuteReader(CommandBehavior.SchemaOnly);
                    }
                    Graph.SuspendLayout();
                    Data.SuspendLayout();
                    if (FullRefresh)
                    {
                        rp.PrepareReport(dr.GetSchemaTable());
                    }
                    rp.ReadQuery(dr, FullRefresh);
                    if (FullRefresh)
                    {
                        rp.PopulateFilter();
                    }

                    // Only time-series reports show the compress checkbox; when checked, the X
                    // axis becomes ordinal and hidden, so games are evenly spaced with the dates
                    // removed.
                    if (r.Type == ReportTypes.IncrementingOverTime)
                    {
                        chkTimeCompression.Visible = true;
                        if (chkTimeCompression.Checked)
                        {
                            Graph.GraphPane.XAxis.Type = AxisType.Ordinal;
                            Graph.GraphPane.XAxis.IsVisible = false;
                        }
                        else
                        {
                            Graph.GraphPane.XAxis.Type = AxisType.Date;
                            Graph.GraphPane.XAxis.IsVisible = true;
                        }
                    }
                    else
                    {
                        chkTimeCompression.Visible = false;
                        // Other report types clear the checkbox, so time compression is off when a
                        // time-series report is next opened.
                        chkTimeCompression.Checked = false;
                    }

                    dr.Close();

                    // Axis ranges are reset to automatic so a previous report's scale does not
                    // carry over.
                    Graph.GraphPane.XAxis.Scale.MinAuto = true;
                    Graph.GraphPane.XAxis.Scale.MaxAuto = true;
                    Graph.GraphPane.YAxis.Scale.MinAuto = true;
                    Graph.GraphPane.YAxis.Scale.MaxAuto = true;
                    // The title uses the player's name for "Player:" reports, and otherwise the
                    // first name segment, so "All Players:Kills" titled on node "Kills" gives "All
                    // Players Kills". Names outside "Player:" need at least one colon.
                    if (r.Name.StartsWith("Player:"))
                    {
                        Graph.GraphPane.Title.Text = cboPlayers.Text + " " + treeReports.SelectedNode.Text.Trim();
                    }
                    else
                    {
                        Graph.GraphPane.Title.Text = r.Name.Substring(0, r.Name.IndexOf(':')) + " " + treeReports.SelectedNode.Text.Trim(); ;
                    }
                    // AxisChange recalculates scales from the curves and is only called when there
                    // is at least one curve to measure.
                    if (Graph.GraphPane.CurveList.Count > 0)
                    {
                        Graph.GraphPane.AxisChange();
                    }

                    Graph.ResumeLayout(true);
                    Data.ResumeLayout(true);
                    Graph.Refresh();
                    // The tab control starts hidden and is shown once a report has been drawn.
                    tabControl1.Visible = true;
                }
            }
            catch (Exception ex)
            {
                HandleError("An error occurred running report " + cboPlayers.Text, ex);
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }
        }

        private void cboReports_SelectedIndexChanged(object sender, EventArgs e)
        {
            RunReport();
        }

        /// <summary>
        /// Shows a tooltip for the point under the mouse, taken from the curve's Tag, which holds a
        /// dictionary from point index to text. The tooltip is only reissued when the hovered curve
        /// or point changes, so moving within one point does not make it flicker.
        /// </summary>
        private bool Graph_MouseMoveEvent(ZedGraphControl sender, MouseEventArgs e)
        {
            CurveItem HoveredCurve = null;
            int PointIndex=-1;
            Graph.GraphPane.FindNearestPoint(new PointF(e.X, e.Y), out HoveredCurve, out PointIndex);
            if (PointIndex > -1)
            {
                if ((HoveredCurve != null) && (HoveredCurve.Tag != null))
                {
                    if ((HoveredCurve != PreviousHoveredCurve) || (PointIndex != PreviousHoveredItem))
                    {
                        GraphToolTip.Show(((Dictionary<int, string>)HoveredCurve.Tag)[PointIndex], Graph, e.X, e.Y, 15000);
                        PreviousHoveredCurve = HoveredCurve;
                        PreviousHoveredItem = PointIndex;
                    }
                }
            }
            // Returning false lets ZedGraph go on with its own mouse handling after the tooltip.
            return false;
        }

        /// <summary>
        /// Last curve and point index given a tooltip; compared on each mouse move to skip repeats.
        /// </summary>
        CurveItem PreviousHoveredCurve = null;
        int PreviousHoveredItem = -1;

        /// <summary>
        /// Creates a database by copying the template under the entered name and then opens it. An
        /// empty entry, as when the prompt is cancelled, does nothing. An existing name makes the
        /// copy throw IOException, and characters that are invalid in a path throw
        /// ArgumentException; both are reported.
        /// </summary>
        private void newDatabaseToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string NewDatabase = Microsoft.VisualBasic.Interaction.InputBox("Enter a new database name, using letters, numbers, and/or spaces.", "New database",
                "", this.Left + this.Width / 2, this.Top + this.Height / 2);
            if (NewDatabase.Length > 0)
            {
                try
                {
                    File.Copy(Path.Combine(DatabasePath, "CleanStats.mdb"), Path.Combine(DatabasePath, NewDatabase) + ".mdb");
                    PopulateDatabaseDropdown();
                    ChangeDatabase(NewDatabase);
                }
                catch (ArgumentException ex)
                {
                    HandleError("I was unable to created that database.", ex);
                }
                catch (IOException ex)
                {
                    HandleError("I was unable to created that database.", ex);
                }
            }
        }

        private void compactDatabaseToolStripMenuItem_Click(object sender, EventArgs e)
        {
            CompactDatabase(true);
        }

        /// <summary>
        /// Compacts the current database with the JRO engine into a temporary file, swaps it in for
        /// the original, and reopens the connection. With ShowMessages false the confirm and size
        /// messages are skipped. Returns false on failure; it also returns true when the user
        /// cancels the confirmation.
        /// </summary>
        public bool CompactDatabase(bool ShowMessages)
        {
            Console.WriteLine("Compacting Database Beginning");
            Console.WriteLine(new StackTrace(true).ToString());
            object JRO=null;
            try
            {
                this.Cursor = Cursors.WaitCursor;
                if (!ShowMessages || (MessageBox.Show("This will take some time. Please be patient.", "Database Compaction"
                    , MessageBoxButtons.OKCancel, MessageBoxIcon.Information) == DialogResult.OK))
                {
                    this.Invalidate();
                    Application.DoEvents();
                    // The engine needs the file unopened, so the shared connection is closed
                    // before compaction.
                    if (Connection.State != ConnectionState.Closed)
                    {
                        Connection.Close();
                    }
                    // The JRO engine is created from its ProgID and called by late binding, with
                    // no compile-time reference to the COM library.
                    JRO = Activator.CreateInstance(Type.GetTypeFromProgID(
                    "JRO.JetEngine"));

                    // The file time makes the temp name unique; "-TEMP-" lets
                    // PopulateDatabaseDropdown delete leftovers from an interrupted run.
                    string NewDatabase = Path.Combine(DatabasePath, CurrentDatabase + "-TEMP-" + DateTime.Now.ToFileTime() + ".mdb");
                    string CurrentDatabaseFile = Path.Combine(DatabasePath, CurrentDatabase + ".mdb");
                    object[] paras = {
                        Connection.ConnectionString,
                        String.Format("Provider=Microsoft.Jet.OLEDB.4.0;" +
                        "Data Source=\"{0}\";" +
                        "Jet OLEDB:Engine Type=5", NewDatabase) };
                    // Waits three seconds while pumping messages, keeping the form responsive
                    // before the engine is called.
                    DateTime Until = DateTime.Now.AddSeconds(3);
                    while (Until.CompareTo(DateTime.Now) > 0)
                    {
                        System.Threading.Thread.Sleep(100);
                        Application.DoEvents();
                    }

                    JRO.GetType().InvokeMember("CompactDatabase",
                        BindingFlags.InvokeMethod, null, JRO,
                        paras);
                    // The output file existing is the success test; only then is the original
                    // deleted and replaced.
                    if (File.Exists(NewDatabase))
                    {
                        if (ShowMessages)
                        {
                            // Arguments are given new size first and old size second, matched by
                            // {1} and {0} in the text; sizes are whole megabytes.
                            MessageBox.Show(String.Format("Old size: {1} MB\nNew size: {0} MB",
                                new FileInfo(NewDatabase).Length / 1024 / 1024,
                                new FileInfo(CurrentDatabaseFile).Length / 1024 / 1024));
                        }
                        File.Delete(CurrentDatabaseFile);
                        File.Move(NewDatabase, CurrentDatabaseFile);
                        Connection.Open();
                        return true;
                    }
                    else
                    {
                        if (ShowMessages)
                        {
                            MessageBox.Show("An error occurred, and the database was not compressed.");
                        }
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure whose inner message contains "already opened" gets a message telling
                // the user to close the program first.
                if ((ex.InnerException != null) && (ex.InnerException.Message.Contains("already opened")))
                {
                    HandleError("The database was locked. Close the utility, then try compacting again.", ex);
                }
                else
                {
                    HandleError("An error occurred while compacting the database.", ex);
                }
                return false;
            }
            finally
            {
                this.Cursor = Cursors.Default ;
                if (JRO != null)
                {
                    // The COM engine is released in every path, including failures and cancels.
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(JRO);
                }
            }
            return true;
        }

        /// <summary>
        /// Shows the error to the user and appends a timestamped entry with the full exception to
        /// UIErrors.txt in the data folder, ending with a dashed line. A failure to write the log
        /// is ignored so error reporting cannot raise a second error. The cursor is reset since
        /// callers may have set the wait cursor.
        /// </summary>
        private void HandleError(string text, Exception ex)
        {
            MessageBox.Show(text + System.Environment.NewLine + System.Environment.NewLine + ex.Message, "An error occurred.",
                MessageBoxButtons.OK, MessageBoxIcon.Warning);
            try
            {
                StreamWriter sw = File.AppendText(Path.Combine(DatabasePath,"UIErrors.txt"));
                sw.WriteLine(DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToLongTimeString());
                sw.WriteLine(text);
                sw.WriteLine(ex.ToString());
                sw.WriteLine("---------------");
                sw.Flush();
                sw.Close();
                sw.Dispose();
            }
            catch(Exception)
            {
            }
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// In simple menu mode the sub-items are hidden, so clicking the parent item runs the
        /// "latest only" download itself; in advanced mode this click does nothing and the
        /// sub-items are used.
        /// </summary>
        private void downloadCurrentToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!advancedToolStripMenuItem.Checked)
            {
                latestOnlyToolStripMenuItem_Click(sender, e);
            }
        }

        /// <summary>
        /// Same simple-mode behavior as the single-player item, for every player in the list.
        /// </summary>
        private void downloadAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!advancedToolStripMenuItem.Checked)
            {
                latestOnlyToolStripMenuItem1_Click(sender, e);
            }
        }

        /// <summary>
        /// Adds a player by name, or selects them when the list already holds that name, compared
        /// without case. Otherwise the player row is created, or an existing row gets a
        /// LastDownload date, so that ChangeDatabase's "LastDownload is not null" query lists them
        /// next time.
        /// </summary>
        private void addToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string NewPlayer = Microsoft.VisualBasic.Interaction.InputBox("Enter the player name.", "New Player",
            "", this.Left + this.Width / 2, this.Top + this.Height / 2);

            if (NewPlayer.Length > 0)
            {
                NewPlayer = NewPlayer.Trim();
                bool Found = false;
                Player p = null;
                foreach (Player a in cboPlayers.Items)
                {
                    if (a.PlayerName.ToUpper() == NewPlayer.ToUpper())
                    {
                        p = a;
                        Found = true;
                        break;
                    }
                }
                if (Found)
                {
                    cboPlayers.SelectedIndex = cboPlayers.Items.IndexOf(p);
                }
                else
                {
                    OleDbCommand c = new OleDbCommand("Select PlayerID from Players where Player = [szPlayer]", Connection);
                    // OleDb binds parameters by position, not by name, so the order of Add calls
                    // must match the order of placeholders in the SQL text.
                    c.Parameters.Add(new OleDbParameter("szPlayer", NewPlayer));
                    object OVal = c.ExecuteScalar();
                    if (OVal == null)
                    {
                        OleDbCommand c2 = new OleDbCommand("Insert Into Players (Player, LastDownload) Select [szPlayer], [dLastDownload]", Connection);
                        c2.Parameters.Add(new OleDbParameter("szPlayer", NewPlayer));
                        // File time 0 is the earliest representable file time, so the player looks
                        // never downloaded while still having a non-null date.
                        c2.Parameters.Add(new OleDbParameter("LastDownload", DateTime.FromFileTime(0)));
                        c2.ExecuteNonQuery();

                    }
                    else
                    {
                        OleDbCommand c2 = new OleDbCommand("Update Players set LastDownload = [dLastDownload] where Player = [szPlayer]", Connection);
                        c2.Parameters.Add(new OleDbParameter("LastDownload", DateTime.FromFileTime(0)));
                        c2.Parameters.Add(new OleDbParameter("szPlayer", NewPlayer));
                        c2.ExecuteNonQuery();
                    }

                    // The same lookup is run again to fetch the ID of the row just inserted or
                    // updated.
                    OVal = c.ExecuteScalar();
                    Player NewPlayerObj = new Player(NewPlayer, Int32.Parse(OVal.ToString()));
                    cboPlayers.Items.Add(NewPlayerObj);
                    cboPlayers.SelectedItem = NewPlayerObj;
                }
                RunReport(true);
            }
        }

        private void latestOnlyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DownloadPlayers(cboPlayers.Text, false, false);
        }

        /// <summary>
        /// Wraps one player name as a one-element list for the overload below.
        /// </summary>
        private void DownloadPlayers(string Player, bool ForceRefresh, bool CheckAll)
        {
            string[] Players = { Player };
            DownloadPlayers(Players, ForceRefresh, CheckAll);
        }

        /// <summary>
        /// Opens the modal download dialog for the given players and then fixes up list entries
        /// that still carry PlayerID -1. One player uses one download thread; several use 2 when
        /// forcing or checking all, otherwise 5.
        /// </summary>
        private void DownloadPlayers(string[] Players, bool ForceRefresh, bool CheckAll)
        {
            int NumberOfDownloadThreads = 1;
            if (Players.Length > 1)
            {
                if (ForceRefresh || CheckAll)
                {
                    NumberOfDownloadThreads = 2;
                }
                else
                {
                    NumberOfDownloadThreads = 5;
                }
            }
            Download d = new Download(Players, this, CurrentDatabase, DatabasePath,
                ForceRefresh, CheckAll, NumberOfDownloadThreads);
            d.ShowDialog();

            // After downloading, each list entry with PlayerID -1 is replaced by a new Player
            // holding the ID found in the database under the exact same name; entries with no
            // match keep -1.
            OleDbCommand c = new OleDbCommand("Select PlayerID, Player from Players where LastDownload is not null order by Player", Connection);
            for (int i=0;i<cboPlayers.Items.Count;i++)
            {
                Player p = (Player)cboPlayers.Items[i];
                if (p.PlayerID == -1)
                {
                    OleDbDataReader dr = c.ExecuteReader();
                    while (dr.Read())
                    {
                        if (dr.GetString(1) == p.PlayerName)
                        {
                            cboPlayers.Items[i] = new Player(p.PlayerName, dr.GetInt32(0));
                            break ;
                        }
                    }
                    dr.Close();
                }
            }
            // Reruns the current report so newly downloaded games show up.
            RunReport();
        }

        private void refreshAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DownloadPlayers(cboPlayers.Text, false, true);
        }

        private void latestOnlyToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            // Builds the name list from the combo box, so only the players it lists are
            // downloaded.
            string[] AllPlayers = new string[cboPlayers.Items.Count];
            int i=0;
            foreach (Player p in cboPlayers.Items)
            {
                AllPlayers[i++] = p.PlayerName;
            }
            DownloadPlayers(AllPlayers,false,false);
        }

        private void refreshAllToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            string[] AllPlayers = new string[cboPlayers.Items.Count];
            int i = 0;
            foreach (Player p in cboPlayers.Items)
            {
                AllPlayers[i++] = p.PlayerName;
            }
            DownloadPlayers(AllPlayers, false, true);
        }

        private void forceUpdateAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DownloadPlayers(cboPlayers.Text, true, true);
        }

        private void forceUpdateAllToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            string[] AllPlayers = new string[cboPlayers.Items.Count];
            int i = 0;
            foreach (Player p in cboPlayers.Items)
            {
                AllPlayers[i++] = p.PlayerName;
            }
            DownloadPlayers(AllPlayers, true, true);
        }

        /// <summary>
        /// Rescales the graph for the new size when it has curves and keeps the filter window
        /// attached to the form.
        /// </summary>
        private void Form1_Resize(object sender, EventArgs e)
        {
            if (Graph.GraphPane.CurveList.Count > 0)
            {
                Graph.GraphPane.AxisChange();
            }
            if (filter != null)
            {
                filter.Position();
            }
        }

        private void newDownloadAvailableToolStripMenuItem_Click(object sender, EventArgs e)
        {
            WebPage.Run("http://www.statsviewer.example/HaloStatTracker/index.htm");
        }

        private void Form1_Move(object sender, EventArgs e)
        {
            if (filter == null)
            {
                return;
            }
            filter.Position();
        }

        /// <summary>
        /// Opens the current database in the program registered for .mdb files; the path is quoted
        /// so folders or names with spaces pass as one argument.
        /// </summary>
        private void openInAccessToolStripMenuItem_Click(object sender, EventArgs e)
        {
            StringBuilder ExePath = new StringBuilder(512, 512);
            uint Count = 512;

            AssocQueryString(0, 2, new StringBuilder(".mdb"), new StringBuilder("open"), ExePath, ref Count);

            if (ExePath.Length > 0)
            {
                ProcessStartInfo startinfo = new ProcessStartInfo(ExePath.ToString(),
                    "\"" + Path.Combine(DatabasePath, CurrentDatabase + ".mdb") + "\"");
                System.Diagnostics.Process.Start(startinfo);
            }
        }

        /// <summary>
        /// Toggles the filter window that RunReport fills for the current report.
        /// </summary>
        private void btn_filter_Click(object sender, EventArgs e)
        {
            if (filter.Visible)
            {
                filter.Hide();
            }
            else
            {
                filter.Show();
            }
        }

        /// <summary>
        /// After confirmation, closes the connection and deletes the current database file.
        /// ChangeDatabase("") then resets the menus and player list even when the delete failed,
        /// and the database menu is rebuilt from the files still present.
        /// </summary>
        private void deleteDatabaseToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show(String.Format("Are you sure you wish to do delete database '{0}'?"
                    , CurrentDatabase), "Permanently Delete Database?",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
            {
                if (Connection.State != ConnectionState.Closed)
                {
                    Connection.Close();
                }
                try
                {
                    File.Delete(Path.Combine(DatabasePath, CurrentDatabase + ".mdb"));
                }
                catch (Exception ex)
                {
                    HandleError("Unable to delete the file.\nTry closing the utility and trying again.", ex);
                }
                ChangeDatabase("");
                PopulateDatabaseDropdown();
            }
        }

        /// <summary>
        /// Lists every .mdb in the data folder as a sub-item of "Select Database", except the
        /// CleanStats.mdb template. Files with "-TEMP-" in their path are leftovers from compaction
        /// and are deleted here.
        /// </summary>
        private void PopulateDatabaseDropdown()
        {
            selectDatabaseToolStripMenuItem.DropDownItems.Clear();
            foreach (string s in Directory.GetFiles(DatabasePath, "*.mdb"))
            {
                if (s.Contains("-TEMP-"))
                {
                    File.Delete(s);
                    continue;
                }
                else if (!s.EndsWith("CleanStats.mdb"))
                {
                    // The item text is the file name without ".mdb"; the shared click handler
                    // passes that text to ChangeDatabase, which adds the extension back.
                    selectDatabaseToolStripMenuItem.DropDownItems.Add(new ToolStripMenuItem(new FileInfo(s).Name.Replace(".mdb", ""), null, new EventHandler(this.selectDatabaseToolStripMenuItem_Click)));
                }
            }
        }

        /// <summary>
        /// Only user selections run the report; selections made in code report an Unknown action
        /// and are run by their caller, so the report is not run twice.
        /// </summary>
        private void treeReports_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (e.Action != TreeViewAction.Unknown)
            {
                RunReport();
            }
        }

        /// <summary>
        /// The "Download Current Player" item needs a selected player. "All Players" reports do not
        /// depend on the player, so they are not rerun.
        /// </summary>
        private void cboPlayers_SelectedIndexChanged(object sender, EventArgs e)
        {
            downloadCurrentToolStripMenuItem.Enabled = cboPlayers.SelectedIndex > -1;
            if ((treeReports.SelectedNode != null) && (!treeReports.SelectedNode.FullPath.ToUpper().StartsWith("ALL PLAYERS")))
            {
                RunReport();
            }
        }

        /// <summary>
        /// Schema-only rerun: only the X axis mode changes, so the data already loaded is redrawn
        /// without querying again.
        /// </summary>
        private void chkTimeCompression_CheckedChanged(object sender, EventArgs e)
        {
            RunReport(false);
        }
        
        /// <summary>
        /// Redraws the graph from the grid's data after the user sorts a column, without querying
        /// again.
        /// </summary>
        private void Data_Sorted(object sender, EventArgs e)
        {
            RunReport(false);
        }

        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Opens the purge dialog on the Cache folder under the data folder after confirmation; any
        /// failure in it is reported through HandleError.
        /// </summary>
        private void purgeDownloadArchiveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if(MessageBox.Show("This will free room on your hard drive, \n  but it will also increase the impact on Bungie.Net servers.\nThis can take a long time. \nAre you sure?",
                "Purge Cache Files?",MessageBoxButtons.YesNo)==DialogResult.Yes)
            {
                try
                {
                    Purge p = new Purge();
                    p.CachePath = Path.Combine(DatabasePath, "Cache");
                    p.ShowDialog();
                }
                catch (Exception ex)
                {
                    HandleError("An error occurred while purging your cache.", ex);
                }
            }
        }

        private void websiteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            WebPage.Run( "http://www.statsviewer.example/HaloStatTracker/index.htm");
        }

        private void helpForumsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            WebPage.Run("http://forums.statsviewer.example");
        }

        private void versionToolStripMenuItem_Click(object sender, EventArgs e)
        {
            MessageBox.Show("Halo 3 Statistics Viewer\nWritten by: Example Author\n"+
                "Website: www.statsviewer.example\n"+
                "Current version: "+Assembly.GetExecutingAssembly().GetName().Version.ToString());
        }

        private void advancedToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// The item checks on click. Checked shows the compaction, purge and download sub-items,
        /// plus the Access item only when a handler for .mdb was found; unchecked hides them again,
        /// and the download parents then act as "latest only" through their own click handlers.
        /// </summary>
        private void advancedToolStripMenuItem_CheckedChanged(object sender, EventArgs e)
        {
            if (advancedToolStripMenuItem.Checked)
            {
                advancedToolStripMenuItem.Text = "Advanced Menu";
                compactDatabaseToolStripMenuItem.Visible = true;
                openInAccessToolStripMenuItem.Visible = AccessInstalled;
                purgeDownloadArchiveToolStripMenuItem.Visible = true;
                foreach (ToolStripMenuItem t in downloadCurrentToolStripMenuItem.DropDownItems)
                {
                    t.Visible = true;
                }
                foreach (ToolStripMenuItem t in downloadAllToolStripMenuItem.DropDownItems)
                {
                    t.Visible = true;
                }
            }
            else
            {
                advancedToolStripMenuItem.Text = "Simple Menu";
                compactDatabaseToolStripMenuItem.Visible = false;
                openInAccessToolStripMenuItem.Visible = false;
                purgeDownloadArchiveToolStripMenuItem.Visible = false;
                foreach (ToolStripMenuItem t in downloadCurrentToolStripMenuItem.DropDownItems)
                {
                    t.Visible = false;
                }
                foreach (ToolStripMenuItem t in downloadAllToolStripMenuItem.DropDownItems)
                {
                    t.Visible = false;
                }
            }
        }

        /// <summary>
        /// Selects each player in turn and runs every report under the second top-level tree node
        /// for that player, through Test.
        /// </summary>
        private void testToolStripMenuItem_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < cboPlayers.Items.Count; i++)
            {
                cboPlayers.SelectedIndex = i;
                Test(treeReports.Nodes[1]);
            }
        }

        /// <summary>
        /// Selects and runs the given report node, pumps messages so the result is drawn, then
        /// recurses into each child node depth first.
        /// </summary>
        private void Test(TreeNode report)
        {
            treeReports.SelectedNode = report;
            RunReport();
            Application.DoEvents();
            foreach (TreeNode t in report.Nodes)
            {
                Test(t);
            }
        }
    }
}
