/*
 * Downloads players' game lists and per-game statistics pages over HTTP, keeps each game page as a
 * zip on disk, and parses the HTML into an .mdb database through the Jet OLE DB provider.
 * DownloadUsers and DownloadUser start at a player's list page, and DownloadPage queues each fetch
 * on pool, either as a web request or, for a game whose html.zip already exists, as a cached
 * request. ProcessWebPage passes a list page to ParseUserPage, which calls DownloadGame for each
 * needed game and queues the next page. A game page is instead written to the cache and read back
 * by ProcessCachedPage, which runs ParseGamePage. Most database calls run under a lock on
 * d.Context, and the static flag Data.Cancel is checked between steps to stop the work.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Data.OleDb;
using System.Runtime.InteropServices;
using System.Globalization;
using System.Text;
using System.Net;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;

namespace Halo3StastisticsDownloader
{
    /// <summary>
    /// Owns one OLE DB connection and one pool; Dispose closes only the connection.
    /// </summary>
    public class Downloader : IDisposable
    {
        /// <summary>
        /// Opened on demand by DownloadUser and DownloadGame when it is closed;
        /// CloseDatabaseConnection and Dispose close it.
        /// </summary>
        OleDbConnection DatabaseConnection;
        /// <summary>
        /// A RegexHelper, not the framework Regex class: here ParseSingle returns one string and
        /// ParseMany a string array, each picked by a Pattern, the HTML, a group name and a date.
        /// </summary>
        private RegexHelper Regex = new RegexHelper();
        /// <summary>
        /// Fixed en-US culture with user overrides turned off, so the page dates parse the same way
        /// whatever the machine's regional settings are.
        /// </summary>
        private IFormatProvider AmericanDateFormat = new CultureInfo("en-US", false);
        /// <summary>
        /// Stays null until DownloadUser or DownloadGame first runs; CheckErroredGames calls it
        /// directly, so one of those must have run before it.
        /// </summary>
        private DatabaseHelper Database;
        /// <summary>
        /// Built in the constructor with the caller's thread count and this instance; DownloadPage
        /// queues every fetch on it.
        /// </summary>
        private ThreadPool pool;

        /// <summary>
        /// Set to one more than the constructor's thread count; Sleep uses it as the upper bound on
        /// live Data instances.
        /// </summary>
        private int ThreadCount = 1;
        /// <summary>
        /// Poll interval in milliseconds for Sleep(); it starts at 10, and DownloadUsers and
        /// DownloadUser raise it to 50 for the rest of the instance's life.
        /// </summary>
        private int DefaultSleep = 10;

        /// <summary>
        /// The file sits in a Halo3Stats subfolder of the local application data folder, and the
        /// connection string appends .mdb, so callers pass the name without an extension: "stats"
        /// opens stats.mdb there. The connection is not opened here.
        /// </summary>
        public Downloader(String Database, int ThreadCount)
        {
            Database = Path.Combine(
                        Path.Combine(
                            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), 
                            "Halo3Stats"), 
                        Database);
            this.DatabaseConnection = new OleDbConnection(String.Format("Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0}.mdb;", Database));
            // The pool gets the unmodified count; only the field is raised by one afterwards.
            pool = new ThreadPool(ThreadCount, this);
            this.ThreadCount = ThreadCount + 1;
        }

        public void CloseDatabaseConnection()
        {
            // Checking the state first makes a second call, or a call before any open, do nothing.
            if (DatabaseConnection != null && DatabaseConnection.State != ConnectionState.Closed)
            {
                DatabaseConnection.Close();
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            CloseDatabaseConnection();
        }

        #endregion


        #region "Downloading Players"

        /// <summary>
        /// Runs players one after another on the calling thread and returns early once cancellation
        /// is set. The entry "Errored Games" is skipped because CheckErroredGames handles that
        /// pseudo-player.
        /// </summary>
        public void DownloadUsers(String[] Players, int ConcurrentPlayers, Data d)
        {
            if (Thread.CurrentThread.Name == null)
                Thread.CurrentThread.Name = "Download Users";

            DefaultSleep = 50;

            for (int pc = 0; pc < Players.Length; pc++)
            {
                if (Players[pc] != "Errored Games")
                {
                    // Each player works on a fresh copy of d, which is disposed once its first
                    // request has been queued.
                    Data tmpData = new Data(d, null, "", DataPurpose.None);
                    DownloadUser(Players[pc], tmpData);
                    tmpData.Dispose();
                    // Sleep(ThreadCount - ConcurrentPlayers, 500) makes the wait limit equal
                    // ConcurrentPlayers. With a constructor count of 4 the field is 5, so
                    // ConcurrentPlayers 3 gives Sleep(2, 500), whose buffer is 5 - 2 = 3, and the
                    // loop polls every 500 ms while more than 3 Data instances exist. A limit
                    // below 2 is raised to 2.
                    Sleep(ThreadCount - ConcurrentPlayers, 500);
                    // Port exhaustion flagged by ProcessWebPage becomes a full cancel here,
                    // between players.
                    if (Data.PortsShutdown)
                        Data.Cancel = true;
                    if (Data.Cancel)
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Retries every game id that Database.GameErrors returns with ForceUpdate on, so
        /// ParseGameHeader and the detail methods rewrite rows that are already stored instead of
        /// skipping them.
        /// </summary>
        public void CheckErroredGames(Data d)
        {
            if (Data.Cancel)
                return;

            d.Player = "Errored Games";
            d.ForceUpdate = true;
            List<int> erroredGames = Database.GameErrors();

            if (erroredGames.Count > 0) { Console.WriteLine("Retrying Errored Games"); }

            int ec = 1;
            foreach (int game in erroredGames)
            {
                // Progress is reported in pages of 25 games. With 30 errored games the total is
                // (int)(30 / 25.0 + .5) + 1 = 2, and the page is ec / 25 + 1, so games 1 to 24
                // show page 1 and games 25 to 30 show page 2.
                d.LogLine("Errored Games", ec / 25 + 1, (int)(erroredGames.Count / 25.0 + .5) + 1, game, Result.Starting);

                // This copy is disposed right after DownloadGame returns; the pool works on the
                // separate Data that DownloadPage builds and queues.
                Data tmpData = new Data(d, null, "", DataPurpose.None);
                DownloadGame(game, tmpData);
                tmpData.Dispose();
                // Throttles on the default limit before the next game is queued.
                Sleep();
                if (Data.Cancel)
                {
                    return;
                }
                ec++;
            }

            // Page, total and game of -1 with GameParsed mark the end of the pseudo-player's run,
            // the same form ParseUserPage logs when a real player finishes.
            d.LogLine("Errored Games", -1, -1, -1, Result.GameParsed);
        }


        public void WaitForCancel()
        {
        }


        /// <summary>
        /// Only queues the first game list page for one player; the rest of that player's work
        /// happens on pool threads through ProcessWebPage and ParseUserPage.
        /// </summary>
        public void DownloadUser(String Player, Data d)
        {
            if (Data.Cancel)
            {
                return;
            }

            try
            {
                // The connection and helper are created on first use, so constructing a Downloader
                // does not touch the database file.
                if (DatabaseConnection.State == ConnectionState.Closed)
                {
                    DatabaseConnection.Open();
                }
                if (Database == null)
                {
                    Database = new DatabaseHelper(DatabaseConnection);
                }

                DefaultSleep = 50;

                Console.WriteLine(String.Format("Starting User {0} at {1}", Player, DateTime.Now.ToLongTimeString()));
                // The trimmed name is stored on d and used both as the database key and in the
                // request URL.
                d.Player = Player.Trim();

                lock (d.Context)
                {
                    // LastDownload is loaded only for incremental runs; with ForceUpdate or
                    // CheckAll it keeps whatever d already holds, and that value is the date
                    // cut-off in ParseUserPage and ParseGameHeader.
                    if (!d.ForceUpdate && !d.CheckAll)
                    {
                        d.LastDownload = Database.PlayerLastDownload(Database.Players.GetID(d.Player));
                    }
                }

                DownloadPage("http://www.bungie.net/Stats/PlayerStatsHalo3.aspx?player=" + d.Player, d, DataPurpose.ListOfGames);
            }
            catch (Exception e)
            {
                // Failures are logged and reported as an Error line, so one player's failure does
                // not stop DownloadUsers.
                Console.LogError("An error occurred in the Downloader, for player " + d.Player, e);
                d.LogLine(d.Player, -1, -1, -1, Result.Error);
            }
        }
        #endregion

        #region Downloading Games
        /// <summary>
        /// Makes sure a game row exists and queues the game page; parsing happens later, on a pool
        /// thread.
        /// </summary>
        public void DownloadGame(int GameID, Data d)
        {
            // This method can be the first one to touch the database, so it repeats DownloadUser's
            // lazy setup.
            if (DatabaseConnection.State == ConnectionState.Closed)
            {
                DatabaseConnection.Open();
            }
            if (Database == null)
            {
                Database = new DatabaseHelper(DatabaseConnection);
            }
            try
            {
                if (Database == null)
                {
                    Database = new DatabaseHelper(DatabaseConnection);
                }

                int ErrorCount = 0;
                // A placeholder game row is added before the download so that a failed parse
                // leaves a record behind, which Database.GameErrors later returns.
                lock (d.Context)
                {
                    bool GameExists = Database.GameExists(GameID, true, out ErrorCount);
                    if (!GameExists)
                    {
                        Database.GameAdd(GameID);
                    }
                }
                // DownloadPage chooses between the cached zip and a new web request.
                DownloadPage("http://www.bungie.net/Stats/GameStatsHalo3.aspx?gameid=" + GameID.ToString(), d, DataPurpose.UserGame);
            }
            catch (Exception e)
            {
                Console.LogError("An error occurred in the Downloader, for game " + GameID, e);
                d.LogLine(d.Player, -1, -1, GameID, Result.Error);
            }
        }

        #endregion


        /// <summary>
        /// Manage the WebRequest
        /// </summary>
        private void DownloadPage(string URL, Data d, DataPurpose Purpose)
        {
            // Throttling happens before the request is built, so the calling thread blocks while
            // too many Data instances are alive.
            Sleep();
            if (Data.Cancel)
            {
                return;
            }

            Data tmpData = new Data(d, null, URL, Purpose);

            // Only game pages are served from the cache; player list pages are always requested
            // from the web.
            if (Purpose == DataPurpose.UserGame && File.Exists(Path.Combine(tmpData.GameCacheDirectory, "html.zip")))
            {
                //use cache
                pool.AddRequest(ThreadPool.ThreadStates.CachedRequest, tmpData);
            }
            else
            {
                WebRequest wr = WebRequest.Create(URL);
                // 120000 ms is two minutes, the limit for GetResponse in ProcessWebPage.
                wr.Timeout = 120000;
                wr.ConnectionGroupName = d.Player + ":" + URL + new Guid().ToString();
                // The request is stored on the Data and is only sent when ProcessWebPage calls
                // GetResponse.
                tmpData.wr = wr;
                pool.AddRequest(ThreadPool.ThreadStates.WebRequest, tmpData);
            }
        }

        /// <summary>
        /// Reads GameData.html back out of a game's html.zip, parses it with ParseGamePage and
        /// disposes d before each return. The zip entry's timestamp, set when ProcessWebPage wrote
        /// it, goes to the parser as the page date; for any other purpose the HTML stays empty and
        /// the date is the current time.
        /// </summary>
        internal Result ProcessCachedPage(Data d)
        {
            DateTime DateTimeOfCachedFile = DateTime.Now;  //only used for games
            StringBuilder sb = new StringBuilder();
            Encoding e = System.Text.Encoding.GetEncoding("utf-8");
            if (DataPurpose.UserGame == d.PurposeForThisRequest)
            {
                try
                {
                    if (Thread.CurrentThread.Name == null)
                        Thread.CurrentThread.Name = d.Player + ":" + d.GameID.ToString();
                    lock (d.Context)
                    {
                        // The cancel check runs inside the lock, so a cancel set while this thread
                        // waited for the lock is still seen before the file is read.
                        if (Data.Cancel)
                        {
                            d.Dispose();
                            return Result.Canceling;
                        }

                        string strLocalpath = Path.Combine(d.GameCacheDirectory, "html.zip");
                        using (ZipInputStream s = new ZipInputStream(File.OpenRead(strLocalpath)))
                        {
                            ZipEntry theEntry;
                            while ((theEntry = s.GetNextEntry()) != null)
                            {
                                // Other entries are ignored; if GameData.html is missing, sb stays
                                // empty and ParseGamePage gets an empty string.
                                if (theEntry.Name == "GameData.html")
                                {
                                    DateTimeOfCachedFile = theEntry.DateTime;

                                    // size starts at the buffer length only so that the loop body
                                    // runs at least once.
                                    int size = 2048;
                                    byte[] data = new byte[2048];
                                    // Reading goes on until Read returns 0, because a read may
                                    // return fewer bytes than the buffer before the end. The
                                    // decoder keeps a multi-byte UTF-8 character that is split
                                    // across two chunks until its last byte arrives.
                                    Decoder decoder = e.GetDecoder();
                                    char[] chars = new char[e.GetMaxCharCount(data.Length)];
                                    while (size > 0)
                                    {
                                        size = s.Read(data, 0, data.Length);
                                        sb.Append(chars, 0, decoder.GetChars(data, 0, size, chars, 0));
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A file held by another process is logged and left in place; any other
                    // failure deletes html.zip, so the next DownloadPage for that game downloads
                    // it again.
                    if (ex.Message.IndexOf("used by another process") > -1)
                    {
                        Console.LogError(String.Format("Download conflict for Game #{0}", d.GameID), ex);
                        d.LogLine(d.Player, -1, -1, d.GameID, Result.Error);
                        d.Dispose();
                        return Result.Error;
                    }
                    Console.LogError(String.Format("Error in cached page for Game #{0}", d.GameID), ex);
                    d.LogLine(d.Player, -1, -1, d.GameID, Result.Error);
                    File.Delete(Path.Combine(d.GameCacheDirectory, "html.zip"));
                    Console.WriteLine("Deleting Cached file for game " + d.GameID);
                    d.Dispose();
                    return Result.Error;
                }
            }
            Result res = ParseGamePage(d, sb.ToString(), DateTimeOfCachedFile);
            // Only Result.Error deletes the cache; DBError, GameNotNeeded and Canceling keep the
            // zip, so a later DownloadPage parses it again without downloading.
            if (res == Result.Error)
            {
                File.Delete(Path.Combine(d.GameCacheDirectory, "html.zip"));
                Console.WriteLine("Deleting Cached file for game " + d.GameID);
            }
            d.Dispose();
            return res;
        }

        /// <summary>
        /// Sends the queued request. A game page is compressed into the cache and then parsed
        /// through ProcessCachedPage, so fresh and cached pages share one parse path; a list page
        /// is read into a string and passed to ParseUserPage.
        /// </summary>
        internal void ProcessWebPage(Data d)
        {
            if (DataPurpose.UserGame == d.PurposeForThisRequest)
            {
                if (Thread.CurrentThread.Name == null)
                    Thread.CurrentThread.Name = d.Player + ":" + d.GameID.ToString();

                try
                {
                    WebRequest wr = d.wr;

                    // GetResponse waits on the network outside the lock, so threads sharing
                    // d.Context are not held up by the download.
                    HttpWebResponse hwr = (HttpWebResponse)wr.GetResponse();
                    lock (d.Context)
                    {
                        // Checked after the response arrives; cancelling closes the response and
                        // drops the Data without writing a cache file.
                        if (Data.Cancel)
                        {
                            hwr.Close();
                            d.Dispose();
                            return;
                        }

                        Stream responseStream = hwr.GetResponseStream();
                        Encoding e = System.Text.Encoding.GetEncoding("utf-8");

                        using(StreamReader sr = new StreamReader(responseStream, e))
                        {
                            //we need to dump this to a local file
                            string strLocalpath = Path.Combine(d.GameCacheDirectory, "html.zip");

                            // Create truncates an older archive at the same path, so no
                            // leftover bytes stay at the end of the file.
                            using (FileStream FileWriter = new FileStream(strLocalpath, FileMode.Create))
                            {
                                using (ZipOutputStream os = new ZipOutputStream(FileWriter))
                                {
                                    // Level 9 is the strongest deflate compression; the single
                                    // entry is stamped with the download time, which
                                    // ProcessCachedPage later reads as the page date.
                                    os.SetLevel(9);
                                    ZipEntry ze = new ZipEntry("GameData.html");
                                    ze.DateTime = DateTime.Now;
                                    os.PutNextEntry(ze);
                                    byte[] buffer = new byte[4096];

                                    // The response body is copied as raw bytes into the entry in
                                    // 4096-byte chunks, so the stored HTML is not decoded or
                                    // re-encoded.
                                    StreamUtils.Copy(responseStream, os, buffer);
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // An inner "lacked sufficient buffer space" error sets PortsShutdown, which
                    // DownloadUsers turns into a cancel after the current player.
                    if (e.InnerException != null && e.InnerException.Message.Contains("the system lacked sufficient buffer space"))
                    {
                        Data.PortsShutdown = true;
                    }
                    Console.LogError(String.Format("Error while downloading web page for game {0}", d.GameID), e);
                    d.LogLine(d.Player, -1, -1, d.GameID, Result.Error);
                    // "not enough space" means a full disk: Cancel stops all work and OutOfRoom
                    // records the reason.
                    if (e.Message.Contains("not enough space"))
                    {
                        //hit bottom, cripple program
                        Data.Cancel = true;
                        Data.OutOfRoom = true;
                    }
                    d.Dispose();
                    return;
                }
                // Runs on the same thread right after the zip is closed, and ProcessCachedPage
                // disposes d.
                ProcessCachedPage(d);
            }
            else
            {
                if (Thread.CurrentThread.Name == null)
                    Thread.CurrentThread.Name = d.Player;

                Stream responseStream = null;
                HttpWebResponse hwr = null;
                StreamReader sr = null;
                String HTML;
                try
                {
                    // For list pages the whole body is read inside the lock, and the finally block
                    // closes the response and the reader on success and on failure.
                    hwr = (HttpWebResponse)d.wr.GetResponse();
                    lock (d.Context)
                    {
                        responseStream = hwr.GetResponseStream();
                        Encoding e = System.Text.Encoding.GetEncoding("utf-8");
                        sr = new StreamReader(responseStream, e);
                        HTML = sr.ReadToEnd();
                    }
                }
                catch (Exception e)
                {
                    if (e.InnerException != null && e.InnerException.Message.Contains("the system lacked sufficient buffer space"))
                    {
                        Data.PortsShutdown = true;
                    }
                    Console.LogError(String.Format("Error while downloading web page for player {0}", d.Player), e);
                    d.LogLine(d.Player, -1, -1, -1, Result.Error);
                    d.Dispose();
                    return;
                }
                finally
                {
                    if (hwr != null) hwr.Close();
                    if (sr != null) sr.Close();
                }
                // Reached only when reading succeeded; ParseUserPage takes over d and disposes it.
                ParseUserPage(d, HTML);
            }
        }

        /// <summary>
        /// Handles one page of a player's game list: each listed game newer than d.LastDownload is
        /// either skipped, when it is already stored, or passed to DownloadGame, and then the next
        /// page is queued or the player is marked done. Each page goes through DownloadPage and the
        /// pool again, so a player with several pages becomes a chain of requests, one per page.
        /// </summary>
        private void ParseUserPage(Data d, String HTML)
        {
            String[] GameID, Reliable, GameDate;
            GameID = new String[0];
            Reliable = new String[0];
            GameDate = new String[0];
            int PageCount = 1;
            int Page = 1;
            try
            {
                if (Data.Cancel)
                {
                    d.Dispose();
                    return;
                }
                lock (d.Context)
                {
                    // Pages with a pager contain "Displaying page"; PageCount and CurrentPage are
                    // read from it and HTML is narrowed to the game list. Without it the page is
                    // treated as page 1 of 1.
                    if (HTML.Contains("Displaying page"))
                    {
                        PageCount = int.Parse(Regex.ParseSingle(Pattern.UserGamesHTML, HTML, "PageCount", DateTime.Now));
                        Page = int.Parse(Regex.ParseSingle(Pattern.UserGamesHTML, HTML, "CurrentPage", DateTime.Now));
                        HTML = Regex.ParseSingle(Pattern.UserGamesHTML, HTML, "GameList", DateTime.Now);
                    }

                    if (Page == 1)
                    {
                        // The start time is recorded only on the first page, before any games are
                        // queued, and it is passed to UpdatePlayerToDownloading when the list
                        // ends.
                        d.DownloadStarted = DateTime.Now;
                    }

                    // The three arrays are parallel: index i of each comes from the same match in
                    // the list.
                    GameID = Regex.ParseMany(Pattern.UserGames, HTML, "GameID", DateTime.Now);
                    Reliable = Regex.ParseMany(Pattern.UserGames, HTML, "Reliable", DateTime.Now);
                    GameDate = Regex.ParseMany(Pattern.UserGames, HTML, "GameDate", DateTime.Now);
                }

                for (int i = 0; i < GameID.Length; i++)
                {
                    if (Data.Cancel)
                    {
                        d.Dispose();
                        return;
                    }
                    Sleep();
                    if (GameID[i].Length == 0)
                    {
                        // The format puts PageCount at {3} and the game id at {2}, to match the
                        // argument order.
                        Console.WriteLine(String.Format("Error parsing Player '{0}' Page {1} of {3} Game {2}", d.Player, Page, GameID[i], PageCount));
                    }
                    else
                    {
                        int ErrorCount = 0;
                        bool GameExists = true;
                        // In en-US, "G" means month/day/year followed by hours, minutes, seconds
                        // and AM/PM.
                        DateTime gameDate = DateTime.ParseExact(GameDate[i], "G", AmericanDateFormat);
                        // A game older than the last download ends the player: the loop breaks and
                        // no further page is requested.
                        if (gameDate.CompareTo(d.LastDownload) < 0)
                        {
                            d.UserIsFinished = true;
                        }
                        else
                        {
                            lock (d.Context)
                            {
                                GameExists = Database.GameExists(int.Parse(GameID[i]), false, out ErrorCount);
                            }
                            // A stored game is skipped unless ForceUpdate is set, and both a
                            // Starting and a GameNotNeeded line are logged for it.
                            if (GameExists && !d.ForceUpdate)
                            {
                                Console.WriteLine(String.Format("Skipping Player '{0}' Page {1} of {3} Game {2}", d.Player, Page, GameID[i], PageCount));
                                d.LogLine(d.Player, Page, PageCount, int.Parse(GameID[i]), Result.Starting);
                                d.LogLine(d.Player, Page, PageCount, int.Parse(GameID[i]), Result.GameNotNeeded);
                            }
                            else
                            {
                                // Any value other than "UNRELIABLE", ignoring case, counts as
                                // reliable; the flag is set on d before DownloadGame builds its
                                // request from d.
                                d.ReliableGame = Reliable[i].ToUpper() != "UNRELIABLE";
                                Console.WriteLine(String.Format("Starting Player '{0}' Page {1} of {3} Game {2}", d.Player, Page, GameID[i], PageCount));
                                d.LogLine(d.Player, Page, PageCount, int.Parse(GameID[i]), Result.Starting);
                                DownloadGame(int.Parse(GameID[i]), d);
                            }
                        }
                    }
                    if (d.UserIsFinished)
                    {
                        break;
                    }
                }
                // The next page is requested only when the cut-off was not reached; ++Page makes
                // the URL ask for the page after the current one, so page 1 requests page 2.
                if (!d.UserIsFinished && Page < PageCount)
                {
                    if (Data.Cancel)
                    {
                        d.Dispose();
                        return;
                    }
                    Sleep();
                    DownloadPage("http://www.bungie.net/Stats/PlayerStatsHalo3.aspx?player=" + d.Player + "&ctl00_mainContent_bnetpgl_recentgamesChangePage=" + (++Page).ToString(), d, DataPurpose.ListOfGames);
                }
                else
                {
                    // After the last page, or after the cut-off, the recorded start time is
                    // written for the player and a final GameParsed line with -1 values is logged.
                    lock (d.Context)
                    {
                        Database.UpdatePlayerToDownloading(Database.Players.GetID(d.Player), d.DownloadStarted);
                    }
                    Console.WriteLine(String.Format("Finishing User {0} at apx. {1}", d.Player, DateTime.Now.ToLongTimeString()));
                    d.LogLine(d.Player, -1, -1, -1, Result.GameParsed);
                }
            }
            catch (Exception e)
            {
                Console.LogError("An error occurred in the Downloader, for player " + d.Player, e);
                d.LogLine(d.Player, -1, -1, -1, Result.Error);
                d.Dispose();
                return;
            }
            // d is disposed on every path. The cancel branches and the catch return early after
            // disposing it themselves.
            d.Dispose();
        }

        /// <summary>
        /// Waits with the full limit: Sleep(0, DefaultSleep) gives a buffer of ThreadCount itself.
        /// </summary>
        private void Sleep()
        {
            Sleep(0, DefaultSleep);
        }
        
        /// <summary>
        /// The limit is ThreadCount minus ThreadBuffer, raised to at least 2, and the thread polls
        /// every Duration ms while Data.InstanceCount is above it. With ThreadCount 5, Sleep(4, 50)
        /// gives 1, which is raised to 2, and Sleep(0, 50) gives 5. Cancellation ends the wait at
        /// the next poll.
        /// </summary>
        private void Sleep(int ThreadBuffer, int Duration)
        {
            ThreadBuffer = ThreadCount - ThreadBuffer;
            if (ThreadBuffer < 2)
            {
                ThreadBuffer = 2;
            }

            while (Data.InstanceCount > ThreadBuffer && !Data.Cancel)
            {
                System.Threading.Thread.Sleep(Duration);
            }
        }

        /// <summary>
        /// Parses a whole game page inside one lock on d.Context, in a fixed order. The header
        /// decides whether the game is needed and sets PlaylistID, GameTypeID and
        /// GameAlreadyInDatabase; ParsePlayerGameDetails fills d.Players, PlayerColors and
        /// PlayerKpD, which ParsePlayerMedals reads; UpdateMedalTable registers medal titles before
        /// medals are looked up by id alone.
        /// </summary>
        private Result ParseGamePage(Data d, String HTML, DateTime DateOfFile)
        {
            if (Data.Cancel)
            {
                return Result.Canceling;
            }
            try
            {
                Result res;
                lock (d.Context)
                {
                    res = ParseGameHeader(d, HTML, DateOfFile);
                    // Any header result other than GameParsed, including GameNotNeeded, stops here
                    // with no player rows written; returning also releases the lock.
                    if (res != Result.GameParsed)
                    {
                        if (d.Player.Length > 0) d.LogLine(d.Player, -1, -1, d.GameID, res);
                        return res;
                    }

                    ParsePlayerGameDetails(d, HTML, DateOfFile);
                    UpdateMedalTable(d, HTML, DateOfFile);
                    ParsePlayerMedals(d, HTML, DateOfFile);

                    // FinishGame takes d.Context again; lock is reentrant for the thread that
                    // already holds it, so this does not block.
                    FinishGame(d);
                }
                return Result.GameParsed;
            }
            catch (System.Data.OleDb.OleDbException e)
            {
                // Database errors return DBError rather than Error, so ProcessCachedPage keeps the
                // cached zip for them.
                Console.LogError("An error occurred in the Downloader, for game " + d.GameID, e);
                d.LogLine(d.Player, -1, -1, d.GameID, Result.DBError);
                // A full disk seen through the database cancels all work and sets OutOfRoom, as
                // the download path does.
                if (e.Message.Contains("Not enough space on disk"))
                {
                    //hit bottom, cripple program
                    Data.Cancel = true;
                    Data.OutOfRoom = true;
                }
                return Result.DBError;
            }
            catch (Exception e)
            {
                // Any other failure, such as a date or number that does not parse, returns Error,
                // and ProcessCachedPage then deletes the cache.
                Console.LogError("An error occurred in the Downloader, for game " + d.GameID, e);
                d.LogLine(d.Player, -1, -1, d.GameID, Result.Error);
                return Result.Error;
            }
        }


        /// <summary>
        /// Reads the id, title and description of each medal on the page as parallel arrays and
        /// passes all three to Medals.GetID; the returned id is discarded.
        /// </summary>
        private void UpdateMedalTable(Data d, String HTML, DateTime DateOfFile)
        {
            HTML = Regex.ParseSingle(Pattern.GameMedalsHTML, HTML, "MedalsHTML", DateOfFile);
            String[] MedalID = Regex.ParseMany(Pattern.GameMedals, HTML, "MedalsID", DateOfFile);
            String[] Titles = Regex.ParseMany(Pattern.GameMedals, HTML, "Title", DateOfFile);
            String[] Descriptions = Regex.ParseMany(Pattern.GameMedals, HTML, "Description", DateOfFile);

            for (int mc = 0; mc < MedalID.Length; mc++)
            {
                Database.Medals.GetID(MedalID[mc], Titles[mc], Descriptions[mc]);
            }
        }

        /// <summary>
        /// Stores each player's medals and derives a per-game contribution score. A player's total
        /// is the sum of medal difficulty times count, multiplied by the kill-to-death ratio from
        /// ParsePlayerGameDetails, and the contribution is that total measured against the average
        /// of the player's group.
        /// </summary>
        private void ParsePlayerMedals(Data d, String HTML, DateTime DateOfFile)
        {
            HTML = Regex.ParseSingle(Pattern.PlayerMedalsHTML, HTML, "PlayerMedalsHTML", DateOfFile);
            String[] Players = Data.Uniquify(Regex.ParseMany(Pattern.PlayerMedals, HTML, "Player", DateOfFile));
            String[] PlayersHTML = Regex.ParseMany(Pattern.PlayerMedals, HTML, "PlayerMedalHTML", DateOfFile);
            // Indexed like d.Players, so it lines up with PlayerColors and PlayerKpD.
            float[] medalDifficultyTotal = new float[d.Players.Length];
            List<string> nonFFA = new List<string>();
            nonFFA.AddRange(new string[] { "0d561a", "172fb5", "261504", "361436", "a13b18", "c61f1f", "c89500", "d842c3" });
            // A game counts as a team game when the first player's color is one of eight fixed
            // values; otherwise every player is scored against the whole field.
            bool isTeamGame = nonFFA.Contains(d.PlayerColors[0]);
            float currentdiffmedals = 0;
            int lastFullIndex = -1;

            for (int i = 0; i < d.Players.Length; i++)
            {
                int pl;
                // The medal section lists players in its own order, so each player in d.Players is
                // found by name to pick the matching medal HTML.
                for (pl = 0; pl < Players.Length; pl++)
                {
                    if (Players[pl] == d.Players[i])
                    {
                        break;
                    }
                }
                String[] medals = Regex.ParseMany(Pattern.PlayerMedal, PlayersHTML[pl], "Medal", DateOfFile);
                String[] counts = Regex.ParseMany(Pattern.PlayerMedal, PlayersHTML[pl], "MedalCount", DateOfFile);
                for (int md = 0; md < medals.Length; md++)
                {
                    Database.PlayerMedalAddOrUpdate(d.GameID, Database.Players.GetID(Players[pl]), Database.Medals.GetID(medals[md]), int.Parse(counts[md]), d.GameAlreadyInDatabase);
                    medalDifficultyTotal[i] += Database.Medals.GetDifficulty(medals[md]) * int.Parse(counts[md]);
                }
                // Example: medals worth 6 in total with a KpD of 1.5 give 9.
                medalDifficultyTotal[i] *= d.PlayerKpD[i];
                currentdiffmedals += medalDifficultyTotal[i];
                
                // Without braces the second if belongs to the first: a group closes at the last
                // player or where the next player's color differs. Groups are runs of adjacent
                // players with equal color, so an order that splits a team yields two groups.
                if(isTeamGame)
                if (i == d.Players.Length - 1
                    || d.PlayerColors[i] != d.PlayerColors[i + 1])
                {
                    for (int pls = lastFullIndex + 1; pls <= i; pls++)
                    {
                        for (pl = 0; pl < Players.Length; pl++)
                        {
                            if (Players[pl] == d.Players[pls])
                            {
                                break;
                            }
                        }
                        // The contribution is the player's share of the group total times the
                        // group size, i - lastFullIndex, so the group averages 1. Two players with
                        // totals 3 and 1 get 3/4*2 = 1.5 and 1/4*2 = 0.5. A zero total or a zero
                        // group sum gives 0 instead of a division.
                        Database.PlayerGameContributionUpdate(
                            Database.Players.GetID(Players[pl]),
                            d.GameID,
                            medalDifficultyTotal[pls] == 0 || currentdiffmedals == 0 ? 0 : medalDifficultyTotal[pls] / currentdiffmedals * (i - lastFullIndex),
                            medalDifficultyTotal[pls]
                            );
                    }
                    // Reset so that the next group starts with a fresh sum and range.
                    currentdiffmedals = 0;
                    lastFullIndex = i;
                }
            }

            // In a free-for-all currentdiffmedals is never reset, so it holds the sum over all
            // players; three players with totals 2, 1 and 0 get 2/3*3 = 2, 1/3*3 = 1 and 0.
            if (!isTeamGame)
            {
                for (int pl = 0; pl < d.Players.Length; pl++)
                {
                    Database.PlayerGameContributionUpdate(
                        Database.Players.GetID(d.Players[pl]),
                        d.GameID,
                        medalDifficultyTotal[pl] == 0 || currentdiffmedals == 0 ? 0 : medalDifficultyTotal[pl] / currentdiffmedals * d.Players.Length,
                        medalDifficultyTotal[pl]
                        );
                }
            }
        }

        /// <summary>
        /// Validates the page and writes the game row. It returns GameParsed only after a GameAdd
        /// or GameUpdate, Error for a page with disabled stats, and GameNotNeeded when the game
        /// predates d.LastDownload or is already stored while ForceUpdate is off.
        /// </summary>
        private Result ParseGameHeader(Data d, String HTML, DateTime DateOfFile)
        {
            bool GameExists = false;
            int ErrorCount = 0;
            // A page without the game id is only logged, and parsing goes on.
            if (!(HTML.Contains(d.GameID.ToString())))
            {
                Console.WriteLine("***Game page did not contain GameID: " + d.GameID);
            }
            if (HTML.Contains("pnlDisabledStats"))
            {
                Console.WriteLine("Page not valid for game " + d.GameID);
                return Result.Error;
            }
            HTML = Regex.ParseSingle(Pattern.GameHeaderHTML, HTML, "GameHeader", DateOfFile);
            // Commas are removed before parsing with the en-US short format "g": month/day/year
            // with hours, minutes and AM/PM, and no seconds.
            DateTime GameDate = DateTime.ParseExact(Regex.ParseSingle(Pattern.GameSummary, HTML, "DateTime", DateOfFile).Replace(",", ""), "g", AmericanDateFormat);
            if (GameDate.CompareTo(d.LastDownload) < 0)
            {
                // Setting UserIsFinished marks the cut-off on this Data, as ParseUserPage does for
                // list entries.
                d.UserIsFinished = true;
                return Result.GameNotNeeded;
            }
            // GameAlreadyInDatabase comes from the check with false and is passed to every
            // AddOrUpdate call later in the parse.
            d.GameAlreadyInDatabase = Database.GameExists(d.GameID, false, out ErrorCount);
            if (d.GameAlreadyInDatabase && !d.ForceUpdate)
            {
                return Result.GameNotNeeded;
            }
            GameExists = Database.GameExists(d.GameID, true, out ErrorCount);
            // The incremented count is the value GameUpdate stores.
            ErrorCount++;
            int iMap = Database.Maps.GetID(Regex.ParseSingle(Pattern.GameSummary, HTML, "Map", DateOfFile));
            d.PlaylistID = Database.Playlists.GetID(Regex.ParseSingle(Pattern.GameSummary, HTML, "Playlist", DateOfFile));
            d.GameTypeID = Database.GameTypes.GetID(Regex.ParseSingle(Pattern.GameSummary, HTML, "GameType", DateOfFile));
            // The length text is parsed as a TimeSpan and kept in whole seconds: "0:12:30" becomes
            // 750.
            int gameLength = (int)(TimeSpan.Parse(Regex.ParseSingle(Pattern.GameSummary, HTML, "Length", DateOfFile)).TotalSeconds);

            // A game the second check did not find is inserted with the header values; otherwise
            // the existing row is updated.
            if (!GameExists)
            {
                Database.GameAdd(d.GameID, GameDate, d.GameTypeID, iMap, d.PlaylistID, gameLength, d.ReliableGame);
                return Result.GameParsed;//we're done!
            }
            else
            {
                if (d.ForceUpdate || !d.GameAlreadyInDatabase)
                {
                    Database.GameUpdate(d.GameID, GameDate, d.GameTypeID, iMap, d.PlaylistID, gameLength, d.ReliableGame, ErrorCount);
                    return Result.GameParsed;//we're done!
                }
            }
            return Result.GameNotNeeded;
        }

        /// <summary>
        /// Writes one row per player, plus weapon, player-versus-player and field stat rows. The
        /// page is cut into four sections and each field is read as an array indexed by player
        /// position, so all sections must list players in the rank table's order. It also sets
        /// d.Players, d.PlayerColors and d.PlayerKpD for ParsePlayerMedals.
        /// </summary>
        private void ParsePlayerGameDetails(Data d, String HTML, DateTime DateOfFile)
        {
            String strPlayersHTML,
                   strKillsHTML,
                   strKillsBreakdown,
                   strAverageStatsHTML;

            strPlayersHTML = Regex.ParseSingle(Pattern.PlayerRankHTML, HTML, "PlayerRankHTML", DateOfFile);
            strKillsHTML = Regex.ParseSingle(Pattern.PlayerKillsHTML, HTML, "PlayerKillsHTML", DateOfFile);
            strKillsBreakdown = Regex.ParseSingle(Pattern.PlayerBreakdownHTML, HTML, "PlayerBreakdownHTML", DateOfFile);
            strAverageStatsHTML = Regex.ParseSingle(Pattern.PlayerFieldStatsHTML, HTML, "FieldStats", DateOfFile);

            d.Players = Regex.ParseMany(Pattern.PlayerRanks, strPlayersHTML, "Gamertag", DateOfFile);
            d.PlayerColors = Regex.ParseMany(Pattern.PlayerRanks, strPlayersHTML, "Color", DateOfFile);
            String[] PlayerRanks = Regex.ParseMany(Pattern.PlayerRanks, strPlayersHTML, "Rank", DateOfFile);
            String[] PlayerScores = Regex.ParseMany(Pattern.PlayerRanks, strPlayersHTML, "Score", DateOfFile);
            String[] Teams = Regex.ParseMany(Pattern.TeamRanks, strPlayersHTML, "Team", DateOfFile);
            String[] TeamColors = new String[0];
            String[] TeamRanks = new String[0];
            String[] TeamScores;
            int TeamIndex = -1;

            // A team game is detected here by any team entry in the rank section, unlike the color
            // test in ParsePlayerMedals.
            bool isTeamGame = Teams.Length > 0;
            if (isTeamGame)
            {
                TeamColors = Regex.ParseMany(Pattern.TeamRanks, strPlayersHTML, "Color", DateOfFile);
                TeamRanks = Regex.ParseMany(Pattern.TeamRanks, strPlayersHTML, "Rank", DateOfFile);
                TeamScores = Regex.ParseMany(Pattern.TeamRanks, strPlayersHTML, "Score", DateOfFile);
            }

            String[] KillPlayers = Data.Uniquify(Regex.ParseMany(Pattern.PlayerKills, strKillsHTML, "Player", DateOfFile));
            String[] KillKills = Regex.ParseMany(Pattern.PlayerKills, strKillsHTML, "Kills", DateOfFile);
            d.PlayerKpD = new float[KillKills.Length];
            String[] KillAssists = Regex.ParseMany(Pattern.PlayerKills, strKillsHTML, "Assists", DateOfFile);
            String[] KillDeaths = Regex.ParseMany(Pattern.PlayerKills, strKillsHTML, "Deaths", DateOfFile);
            String[] KillSpread = Regex.ParseMany(Pattern.PlayerKills, strKillsHTML, "Spread", DateOfFile);
            String[] KillSuicides = Regex.ParseMany(Pattern.PlayerKills, strKillsHTML, "Suicides", DateOfFile);
            String[] KillBetrayals = Regex.ParseMany(Pattern.PlayerKills, strKillsHTML, "Betrayals", DateOfFile);
            String[] KillScores = Regex.ParseMany(Pattern.PlayerKills, strKillsHTML, "Score", DateOfFile);

            

            String[] bdPlayer = Data.Uniquify(Regex.ParseMany(Pattern.PlayerBreakdown, strKillsBreakdown, "Player", DateOfFile));
            String[] Weapons = Regex.ParseMany(Pattern.PlayerBreakdown, strKillsBreakdown, "Weapons", DateOfFile);
            String[] Melee = Regex.ParseMany(Pattern.PlayerBreakdown, strKillsBreakdown, "Melee", DateOfFile);
            String[] Grenades = Regex.ParseMany(Pattern.PlayerBreakdown, strKillsBreakdown, "Grenades", DateOfFile);
            String[] Vehicle = Regex.ParseMany(Pattern.PlayerBreakdown, strKillsBreakdown, "Vehicle", DateOfFile);
            String[] Other = Regex.ParseMany(Pattern.PlayerBreakdown, strKillsBreakdown, "Other", DateOfFile);
            String[] bdWeapons = Regex.ParseMany(Pattern.PlayerBreakdown, strKillsBreakdown, "WeaponsHTML", DateOfFile);

            String[] fsPlayer = Data.Uniquify(Regex.ParseMany(Pattern.PlayerFieldStats, strAverageStatsHTML, "Player", DateOfFile));

            String[] fsStatTitle = Regex.ParseMany(Pattern.FieldStatHeaders, strAverageStatsHTML, "Name", DateOfFile);
            String[] fsHeadshots = Regex.ParseMany(Pattern.PlayerFieldStats, strAverageStatsHTML, "Headshots", DateOfFile);
            String[] fsScore1 = Regex.ParseMany(Pattern.PlayerFieldStats, strAverageStatsHTML, "Score1", DateOfFile);
            String[] fsScore2 = Regex.ParseMany(Pattern.PlayerFieldStats, strAverageStatsHTML, "Score2", DateOfFile);
            String[] fsKillHTML = Regex.ParseMany(Pattern.PlayerFieldStats, strAverageStatsHTML, "KillHTML", DateOfFile);

            int highTeamScore = 0;

            if (isTeamGame)
            {
                for (int tp = 0; tp < d.Players.Length; tp++)
                {
                    // In team games each player takes the rank of the team with the same color.
                    TeamIndex = RetrieveTeamIndex(d.PlayerColors[tp], TeamColors);
                    PlayerRanks[tp] = TeamRanks[TeamIndex];
                }
            }

            // highTeamScore holds the largest parsed rank, not a score; ranks that do not parse
            // count as 0 here.
            for (int rp = 0; rp < d.Players.Length; rp++)
            {
                int rankValue = 0;
                int.TryParse(PlayerRanks[rp], out rankValue);
                if (rankValue > highTeamScore)
                {
                    highTeamScore = rankValue;
                }
            }

            for (int i = 0; i < d.Players.Length; i++)
            {
                int PlayerRanksValue = 0;
                // A rank that does not parse is stored as 128. Because the maximum was computed
                // before this, such a player loses unless the highest rank is 256 or more.
                if (!int.TryParse(PlayerRanks[i], out PlayerRanksValue))
                {
                    PlayerRanks[i] = "128";
                    PlayerRanksValue = 128;
                }

                int GamertagID = Database.Players.GetID(d.Players[i]);
                // The returned color id is discarded.
                Database.Colors.GetID(d.PlayerColors[i]);

                int Victory = 0;
                // Victory is 1 when the rank is within the top half of the largest rank, else -1.
                // With ranks 1 to 8, ranks 1 to 4 win, since 4/8 = 0.5; in a two-team game rank 1
                // wins and rank 2 loses. If no rank parsed, every player gets 1.
                if (highTeamScore == 0)
                {
                    Victory = 1;
                }
                else
                {
                    Victory = (double)PlayerRanksValue / highTeamScore <= 0.5 ? 1 : -1;
                }

                // For a stored player row the update runs only with ForceUpdate or for a game new
                // to the database; otherwise the method returns, leaving the remaining players'
                // weapons, kills and field stats untouched and their PlayerKpD at 0.
                if (Database.PlayerGameExists(d.GameID, GamertagID))
                {
                    if (d.ForceUpdate || !d.GameAlreadyInDatabase)
                    {
                        Database.PlayerGameUpdate(d.GameID, 
                            Victory, GamertagID, d.PlayerColors[i], PlayerRanks[i], 
                            PlayerScores[i], KillKills[i], KillAssists[i], KillDeaths[i], 
                            KillSpread[i], KillSuicides[i], KillBetrayals[i], Weapons[i], 
                            Melee[i], Grenades[i], Vehicle[i], Other[i], fsHeadshots[i]);
                    }
                    else
                        return;
                }
                else
                    Database.PlayerGameAdd(d.GameID, 
                        Victory, GamertagID, d.PlayerColors[i], PlayerRanks[i], 
                        PlayerScores[i], KillKills[i], KillAssists[i], KillDeaths[i], 
                        KillSpread[i], KillSuicides[i], KillBetrayals[i], Weapons[i], 
                        Melee[i], Grenades[i], Vehicle[i], Other[i], fsHeadshots[i]);

                // Kills over deaths plus 0.1 keeps the ratio finite: 10 kills and 4 deaths give
                // about 2.44, and 5 kills with no deaths give 50.
                d.PlayerKpD[i] = float.Parse(KillKills[i]) / (float.Parse(KillDeaths[i]) + .1F);
                String[] wepname = Regex.ParseMany(Pattern.PlayerWeaponUsage, bdWeapons[i], "Name", DateOfFile);
                String[] wepdesc = Regex.ParseMany(Pattern.PlayerWeaponUsage, bdWeapons[i], "Desc", DateOfFile);
                String[] wepcount = Regex.ParseMany(Pattern.PlayerWeaponUsage, bdWeapons[i], "Count", DateOfFile);
                // Only the weapon whose name equals the carnage weapon is flagged true in its row.
                String wepcarnage = Regex.ParseSingle(Pattern.PlayerWeaponCarnage, bdWeapons[i], "Weapon", DateOfFile);
                
                for (int weps = 0; weps < wepname.Length; weps++)
                {
                    Database.PlayerWeaponAddOrUpdate(d.GameID, GamertagID,
                        Database.Weapons.GetID(wepname[weps], wepdesc[weps]),
                        int.Parse(wepcount[weps]),
                        wepcarnage == wepname[weps], d.GameAlreadyInDatabase);
                }

                // The kills on each opponent are read from this player's field stats HTML.
                String[] kbPlayer = Regex.ParseMany(Pattern.PlayerKillBreakdown, fsKillHTML[i], "PlayerKilled", DateOfFile);
                String[] kbKills = Regex.ParseMany(Pattern.PlayerKillBreakdown, fsKillHTML[i], "Count", DateOfFile);

                for (int pvp = 0; pvp < kbPlayer.Length; pvp++)
                {
                    Database.PlayervsPlayerAddOrUpdate(d.GameID, GamertagID,
                        Database.Players.GetID(kbPlayer[pvp]),
                        int.Parse(kbKills[pvp]),
                        d.GameAlreadyInDatabase);
                }

                // Score1 and Score2 are stored under the third and fourth field stat header names,
                // each combined with the game type to get the field stat id.
                Database.PlayerFieldStatsAddOrUpdate(
                    d.GameID, GamertagID,
                    Database.FieldStats.GetID(fsStatTitle[2], d.GameTypeID), fsScore1[i],
                    d.GameAlreadyInDatabase);
                Database.PlayerFieldStatsAddOrUpdate(
                    d.GameID, GamertagID,
                    Database.FieldStats.GetID(fsStatTitle[3], d.GameTypeID), fsScore2[i],
                    d.GameAlreadyInDatabase);
            }
        }

        /// <summary>
        /// Returns the first index whose color equals PlayerColor, or -1 when none does.
        /// </summary>
        private int RetrieveTeamIndex(String PlayerColor, String[] TeamColors)
        {
            for (int i = 0; i < TeamColors.Length; i++)
                if (TeamColors[i] == PlayerColor)
                    return i;
            return -1;
        }
        /// <summary>
        /// Marks the game finished in the database and logs GameParsed only when a player name is
        /// set.
        /// </summary>
        private void FinishGame(Data d)
        {
            lock (d.Context)
            {
                Database.GameFinish(d.GameID);
            }
            Console.WriteLine(String.Format("   Finished Player '{0}' Game {1}", d.Player, d.GameID));
            if (d.Player != null && d.Player.Length > 0) d.LogLine(d.Player, -1, -1, d.GameID, Result.GameParsed);
        }
    }
}
