/*
 * Shows live progress for a batch of player downloads as a grid of squares drawn into one bitmap,
 * and runs the download on a background thread. The main constructor builds one square per player
 * plus an "Errored Games" square and hands ShowProgress to the downloader as its status callback.
 * Calls from worker threads are passed to the UI thread with Invoke, which redraws the affected
 * squares. A 500 ms timer sets the window title to the percent done, elapsed time and estimated
 * time left. When the database file reaches about 2 GB, the timer stops the workers, compacts the
 * database and restarts the download. The flags closing, Cleaning and the static Data.Cancel
 * coordinate all of these paths.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Halo3StatisticsViewer
{
    public partial class Download : Form
    {
        DateTime PortShutdownDetected = DateTime.Now;
        /// <summary>
        /// Grid size in squares; both start at 1 and are grown by the main constructor until the
        /// grid has room for every name.
        /// </summary>
        private int SquaresXCount = 1;
        private int SquaresYCount = 1;
        /// <summary>
        /// One square per name in PlayerNames, keyed by that name, including the "Errored Games"
        /// entry.
        /// </summary>
        Dictionary<string, PlayerSquare> Players = new Dictionary<string, PlayerSquare>();
        private string Database = "";
        private string DatabasePath = "";
        /// <summary>
        /// Names passed to the downloader; the main constructor always appends "Errored Games" as
        /// the last entry.
        /// </summary>
        string[] PlayerNames = new string[0];
        int ConcurrentPlayers = 3;
        DateTime DownloadStarted = new DateTime();
        /// <summary>
        /// Set once the retry pass begins; it forces the shown percentage to 100% and adds the
        /// retry note to the title.
        /// </summary>
        private bool TryingErroredGames = false;
        /// <summary>
        /// Set when the form starts closing; StartDownload and the timer check it so they stop
        /// waiting and return.
        /// </summary>
        private bool closing = false;

        /// <summary>
        /// Leaves Players empty and creates no downloader; only the main constructor prepares a
        /// download.
        /// </summary>
        public Download()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Status callback handed to Data, and it can be called from worker threads. Off the UI
        /// thread it re-invokes itself on the form's thread through the stored delegate and waits
        /// for it to finish. On the UI thread it updates the named square and redraws it.
        /// </summary>
        private void ShowProgress(string Player, int Page, int PageCount, Int32 GameID, Halo3StastisticsDownloader.Result Finished)
        {
            if (this.pictureBox1.InvokeRequired)
            {
                this.Invoke(ShowProgressDelegate, Player, Page, PageCount, GameID, Finished);
            }
            else
            {
                // A report for the "Errored Games" entry also updates every player square that
                // lists this GameID, passing -1 for page and page count. After that it still
                // updates the "Errored Games" square itself below.
                if (Player == "Errored Games")
                {
                    foreach (PlayerSquare p in Players.Values)
                    {
                        if (p.Games.ContainsKey(GameID))
                        {
                            p.Update(-1, -1, GameID, Finished);
                            DrawPlayer(p);
                            pictureBox1.Refresh();
                        }
                    }
                }
                // Throws if Player is not a key in Players, so the callback may only name entries
                // from PlayerNames.
                Players[Player].Update(Page, PageCount, GameID, Finished);
                DrawPlayer(Players[Player]);
            }
        }

        /// <summary>
        /// Paints one square into the backing bitmap, then invalidates only that square's area on
        /// screen. A finished square with no error is filled green and one with an error red. A
        /// square with no User image is grey, and otherwise the image is stretched over the square.
        /// The name is drawn at the bottom-left corner.
        /// </summary>
        private void DrawPlayer(PlayerSquare ps)
        {
            Graphics g = Graphics.FromImage(pictureBox1.Image);
            // Integer division happens before the float conversion, so 2048 / 3 gives 682 and
            // leaves a thin unused strip at the right edge.
            float BoxWidth = pictureBox1.Image.Width / SquaresXCount;
            float BoxHeight = pictureBox1.Image.Height / SquaresYCount;

            if (ps.reallyFinished && !ps.PlayerError)
                g.FillRectangle(Brushes.Green, new RectangleF(ps.XPos * BoxWidth, ps.YPos * BoxHeight, BoxWidth, BoxHeight));
            else if (ps.reallyFinished && ps.PlayerError)
                g.FillRectangle(Brushes.Red, new RectangleF(ps.XPos * BoxWidth, ps.YPos * BoxHeight, BoxWidth, BoxHeight));
            else if (ps.User == null)
                g.FillRectangle(Brushes.Gray, new RectangleF(ps.XPos * BoxWidth, ps.YPos * BoxHeight, BoxWidth, BoxHeight));
            else
                g.DrawImage(ps.User, new RectangleF(ps.XPos * BoxWidth, ps.YPos * BoxHeight, BoxWidth, BoxHeight), new RectangleF(-.5f, -.5f, ps.User.Width, ps.User.Height), GraphicsUnit.Pixel);

            // The font size is computed once and cached on the square. It starts at 255 and
            // shrinks by 10% (255, 229.5, 206.55, ...) until the name fits the box width.
            if (ps.FontSize < 1)
            {
                ps.FontSize = 255;
                while (g.MeasureString(ps.Player, new Font("Arial", ps.FontSize)).Width > BoxWidth)
                    ps.FontSize *= .9f;
            }

            using (Font font = new Font("Arial", ps.FontSize))
                g.DrawString(ps.Player, font, Brushes.Black, new PointF(
                    ps.XPos * BoxWidth,
                    (ps.YPos + 1) * BoxHeight - g.MeasureString(ps.Player, font).Height)
                );
            g.Dispose();

            // Ratios from bitmap pixels to control pixels, because the picture box stretches the
            // bitmap to its own size.
            float wr = (float)pictureBox1.Width / pictureBox1.Image.Width;
            float hr = (float)pictureBox1.Height / pictureBox1.Image.Height;

            // Widened by 2 pixels on each side so rounding in the scaled rectangle does not leave
            // a stale edge.
            pictureBox1.Invalidate(new Rectangle((int)(ps.XPos * BoxWidth * wr) - 2, (int)(ps.YPos * BoxHeight * hr) - 2, (int)(BoxWidth * wr) + 4, (int)(BoxHeight * hr) + 4));
            pictureBox1.Update();
        }

        frmMain parentForm;
        /// <summary>
        /// Appends the "Errored Games" entry, sizes the grid, draws a square for every name and
        /// creates the Data object that the downloads report through. Nothing is downloaded until
        /// the form is shown.
        /// </summary>
        public Download(string[] PlayersToDownload, frmMain ParentForm, string Database, string DatabasePath, bool ForceDownload, bool CheckAll, int UsersAtOneTime)
        {
            parentForm = ParentForm;
            string[] arrPlayersToDownload = new string[PlayersToDownload.Length + 1];
            PlayersToDownload.CopyTo(arrPlayersToDownload, 0);
            arrPlayersToDownload[arrPlayersToDownload.Length - 1] = "Errored Games";
            InitializeComponent();
            this.Database = Database;
            this.PlayerNames = arrPlayersToDownload;
            int arrLen = 1;
            bool toggle = true;
            // The grid grows by adding a column, then a row, alternately, until it has enough
            // cells. For example, 5 names give 1x1 → 2x1 → 2x2 → 3x2, which is 6 cells.
            while (arrLen < arrPlayersToDownload.Length)
            {
                if (toggle)
                {
                    SquaresXCount++;
                    toggle = false;
                }
                else
                {
                    SquaresYCount++;
                    toggle = true;
                }
                arrLen = SquaresXCount * SquaresYCount;
            }

            int x = 0;
            int y = 0;

            // The squares are drawn into a fixed 2048x1536 bitmap whatever the window size; the
            // picture box scales it for display.
            pictureBox1.Image = new Bitmap(2048, 1536);
            foreach (String p in arrPlayersToDownload)
            {
                Players.Add(p, new PlayerSquare(p, x, y));
                DrawPlayer(Players[p]);
                // Squares are placed row by row, left to right.
                if (++x >= SquaresXCount)
                {
                    x = 0;
                    y++;
                }
            }


            // Kept in a field so ShowProgress can pass it to Invoke when it is called off the UI
            // thread.
            ShowProgressDelegate = new Halo3StastisticsDownloader.Data.ReportStatus(ShowProgress);

            // These static flags are shared with the downloader library and are reset here so an
            // earlier cancel or full-disk state does not stop this run.
            Halo3StastisticsDownloader.Data.Cancel = false;
            Halo3StastisticsDownloader.Data.OutOfRoom = false;

            ConcurrentPlayers = UsersAtOneTime;

            this.DatabasePath = DatabasePath;
            d = new Halo3StastisticsDownloader.Data(this.DatabasePath);
            d.ReportStatusDelegate = ShowProgressDelegate;
            d.ForceUpdate = ForceDownload;
            d.CheckAll = CheckAll;
            CheckThreadCount.Enabled = true;
        }

        private Halo3StastisticsDownloader.Data.ReportStatus ShowProgressDelegate;

        private Halo3StastisticsDownloader.Data d;
        private Halo3StastisticsDownloader.Downloader down;

        /// <summary>
        /// Cancels all work and, unless the close came from Application.Exit, keeps pumping
        /// messages until Data.InstanceCount falls to 1. Every 30 seconds it asks whether to quit
        /// the application. Data is disposed only on that waiting path; the Downloader is disposed
        /// on both paths.
        /// </summary>
        private void Download_FormClosing(object sender, FormClosingEventArgs e)
        {
            closing = true;
            Halo3StastisticsDownloader.Data.Cancel = true;
            DateTime tooLong = DateTime.Now;
            if (e.CloseReason != CloseReason.ApplicationExitCall)
            {
                while (Halo3StastisticsDownloader.Data.InstanceCount > 1)
                {
                    System.Threading.Thread.Sleep(10);
                    Application.DoEvents();
                    // The difference is negative, so less than -30 means more than 30 seconds have
                    // passed since tooLong was last set.
                    if (tooLong.Subtract(DateTime.Now).TotalSeconds < -30)
                    {
                        if (MessageBox.Show("Do you want to shut down the application?", "Exiting is taking a while.", MessageBoxButtons.YesNo) == DialogResult.Yes)
                        {
                            Application.Exit();
                            break;
                        }
                        else
                            tooLong = DateTime.Now;
                    }
                }
                d.Dispose();
            }
            if (down != null)
                down.Dispose();
            CheckThreadCount.Enabled = false;
        }

        /// <summary>
        /// Runs on a background thread. It clears every square's progress and downloads all names
        /// with ConcurrentPlayers users at once, waiting until Data.InstanceCount falls to 1. It
        /// then runs CheckErroredGames and downloads again only the players marked with an error,
        /// waiting again. It returns early if closing is set, and the compaction path in the timer
        /// calls it again.
        /// </summary>
        public void StartDownload()
        {
            if (closing)
                return;
            // Cleared here because the compaction path sets Cancel to stop the workers before it
            // restarts this method.
            Halo3StastisticsDownloader.Data.Cancel = false;
            Console.WriteLine("Starting Download");
            Console.WriteLine(new System.Diagnostics.StackTrace(true).ToString());
            // A restart after compaction gets a fresh Downloader, and the previous one is disposed
            // first.
            if (down != null)
                down.Dispose();
            down = new Halo3StastisticsDownloader.Downloader(Database, 9);
            DownloadStarted = DateTime.Now;
            foreach (PlayerSquare p in Players.Values)
            {
                p.PlayerIsFinished = false;
                p.reallyFinished = false;
                p.Pages.Clear();
                p.Games.Clear();
            }
            TryingErroredGames = false;
            down.DownloadUsers(PlayerNames, ConcurrentPlayers, d);
            while (Halo3StastisticsDownloader.Data.InstanceCount > 1)
            {
                System.Threading.Thread.Sleep(10);
                Application.DoEvents();
                if (closing)
                    return;
            }
            TryingErroredGames = true;
            down.CheckErroredGames(d);
            List<string> errors = new List<string>();
            foreach (PlayerSquare p in Players.Values)
                if (p.PlayerError)
                    errors.Add(p.Player);
            down.DownloadUsers(errors.ToArray(), ConcurrentPlayers, d);
            while (Halo3StastisticsDownloader.Data.InstanceCount > 1)
            {
                System.Threading.Thread.Sleep(10);
                Application.DoEvents();
                if (closing)
                    return;
            }
        }

        /// <summary>
        /// Stretch mode makes the bitmap fill the control, which the ratio math in DrawPlayer
        /// relies on. The download runs on its own thread so the form keeps responding to input.
        /// </summary>
        private void Download_Shown(object sender, EventArgs e)
        {
            this.pictureBox1.SizeMode = PictureBoxSizeMode.StretchImage;
            System.Threading.Thread t = new System.Threading.Thread(new System.Threading.ThreadStart(StartDownload));
            t.Start();
        }

        private bool Cleaning = false;
        private bool CleaningFailed = false;

        /// <summary>
        /// Runs every 500 ms. If the database file exceeds 2,147,000,000 bytes, just under 2^31, it
        /// cancels the workers and waits at most 30 seconds before the application must exit. It
        /// then closes the connection, pauses 3 seconds (30 × 100 ms) and asks the parent form to
        /// compact. Success restarts StartDownload on a new thread; failure sets CleaningFailed,
        /// which stops all later title updates. Otherwise it writes one status line to the title,
        /// checking conditions in this order: out of room, canceled, ports saturated, still
        /// running, finished.
        /// </summary>
        private void CheckThreadCount_Tick(object sender, EventArgs e)
        {
            if (Cleaning)
                return;
            if (!closing && new System.IO.FileInfo(System.IO.Path.Combine(DatabasePath, Database + ".mdb")).Length > 2147000000L)
            {
                lock (this)
                {
                    if (Cleaning)
                        return;
                }
                Cleaning = true;
                CheckThreadCount.Enabled = false;
                this.Text = "Compacting Database (hit 2GB), this will take a bit. Do *not* close me.";
                Halo3StastisticsDownloader.Data.Cancel = true;
                DateTime tooLong = DateTime.Now;
                while (Halo3StastisticsDownloader.Data.InstanceCount > 1)
                {
                    if (tooLong.Subtract(DateTime.Now).TotalSeconds < -30)
                    {
                        MessageBox.Show("Shutting down all of the threads is taking too long. The application must exit.", "A problem has occurred");
                        closing = true;
                        Application.Exit();
                        return;
                    }
                    System.Threading.Thread.Sleep(10);
                    Application.DoEvents();
                    if (closing)
                        return;
                }
                down.CloseDatabaseConnection();
                for (int i = 0; i < 30; i++)
                {
                    System.Threading.Thread.Sleep(100);
                    Application.DoEvents();
                }
                if (closing)
                    return;
                if (parentForm.CompactDatabase(false))
                {
                    System.Threading.Thread t = new System.Threading.Thread(new System.Threading.ThreadStart(StartDownload));
                    t.Start();
                    Cleaning = false;
                }
                else
                {
                    CleaningFailed = true;
                    this.Text = "Compacting Database Failure. Restart required.";
                }
                CheckThreadCount.Enabled = true;
                return;
            }
            if (CleaningFailed)
                return;
            // The timer is re-enabled after compaction either way, so these checks run on every
            // tick.
            if (Halo3StastisticsDownloader.Data.OutOfRoom)
                this.Text = String.Format("Canceled Downloading. Hard drive out of room. {0} threads to close.", Halo3StastisticsDownloader.Data.InstanceCount);
            else if (Halo3StastisticsDownloader.Data.Cancel)
                this.Text = String.Format("Canceled Downloading. {0} threads to close.", Halo3StastisticsDownloader.Data.InstanceCount);
            else if (Halo3StastisticsDownloader.Data.PortsShutdown)
                this.Text = "Internet Ports Saturated: Please restart application.";
            else if (Halo3StastisticsDownloader.Data.InstanceCount > 1)
            {
                // Each player except "Errored Games" counts 1/(N-1), where N is Players.Count. A
                // player still in progress earns 4% of that share spread across its pages, for
                // each finished game. With 4 players and 10 pages, each finished game adds 0.1 ×
                // 0.25 × 0.04 = 0.001, which is 0.1%.
                float PercentComplete = 0;

                foreach (PlayerSquare p in Players.Values)
                {
                    if (p.Player == "Errored Games")
                        continue;
                    if (p.PlayerIsFinished && p.reallyFinished)
                        PercentComplete += 1f / (Players.Count - 1f);
                    else if (p.PageCount > 0)
                        foreach (int pg in p.Pages.Keys)
                            foreach (int g in p.Pages[pg].Keys)
                                if (p.Games[g].Finished)
                                    PercentComplete += ((1f / p.PageCount) * (1f / (Players.Count - 1f)) * .04f);
                }
                if (TryingErroredGames)
                    PercentComplete = 1;

                DateTime now = DateTime.Now;
                TimeSpan elapsedTime = now.Subtract(DownloadStarted);
                // Total time is projected as elapsed divided by the fraction done, and remaining
                // is total minus elapsed. For example, 10 minutes at 25% gives 40 minutes total
                // and 30 minutes remaining.
                TimeSpan totalEstimatedTime = new TimeSpan(TimeSpan.TicksPerMillisecond * (long)((float)elapsedTime.TotalMilliseconds * 1f / PercentComplete));
                TimeSpan remainingTime = totalEstimatedTime.Subtract(elapsedTime);
                // Current threads are shown as InstanceCount - 1. The remaining-time estimate
                // appears only after a full minute, when the fraction has had time to settle, and
                // never while closing.
                if (Halo3StastisticsDownloader.Data.OutOfRoom)
                    this.Text = String.Format("{1} Current threads: {0} Complete: {2:P} Elapsed: {3:00}:{4:00}:{5:00}", Halo3StastisticsDownloader.Data.InstanceCount - 1, closing ? " **Stopping. Hard drive out of room.**" : "", PercentComplete,
                            (int)elapsedTime.TotalHours, elapsedTime.Minutes, elapsedTime.Seconds);
                else if (elapsedTime.TotalMinutes >= 1 && !closing)
                    this.Text = String.Format("Current threads: {0} {1} Complete: {2:P} {9} Elapsed: {3:00}:{4:00}:{5:00} Estimated Remaining: {6:00}:{7:00}:{8:00}", Halo3StastisticsDownloader.Data.InstanceCount - 1, "", PercentComplete,
                                (int)elapsedTime.TotalHours, elapsedTime.Minutes, elapsedTime.Seconds, (int)remainingTime.TotalHours, remainingTime.Minutes, remainingTime.Seconds, TryingErroredGames ? "Retrying Errored Games" : "");
                else
                    this.Text = String.Format("{1} Current threads: {0} Complete: {2:P} Elapsed: {3:00}:{4:00}:{5:00}", Halo3StastisticsDownloader.Data.InstanceCount - 1, closing ? " **Closing, please wait a moment**" : "", PercentComplete,
                            (int)elapsedTime.TotalHours, elapsedTime.Minutes, elapsedTime.Seconds);
            }
            else
            {
                this.Text = "Finished Downloading!";
            }
        }
    }
}
