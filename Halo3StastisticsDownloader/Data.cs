/*
 * Holds the state of a statistics download request. A root instance is built from a working
 * directory. Each follow-up page request is a child built from its predecessor: it copies the
 * predecessor's settings and shares its output writer and viewed list. Each instance is counted in
 * a static registry from construction until Dispose, and static flags such as Cancel are shared by
 * all instances. Marking a child finished walks the Parent chain, so the root is marked too.
 */
using System;
using System.IO;
using System.Net;
using System.Collections.Generic;

namespace Halo3StastisticsDownloader
{
    public class Data : IDisposable
    {
        public static bool PortsShutdown = false;
        public static int InstanceCount = 0;
        /// <summary>
        /// Read by ThreadPool workers, which stop their loop once this is set and their queue is
        /// empty.
        /// </summary>
        public static bool Cancel = false;
        public static bool OutOfRoom = false;
        /// <summary>
        /// Registry of live instances. Each add and remove here happens under a lock on this list,
        /// together with the matching InstanceCount change.
        /// </summary>
        static List<Data> Items = new List<Data>();
        bool userFinished = false;
        public bool UserIsFinished
        {
            get { return userFinished; }
            // Setting the flag first sets it on the parent, which recurses up to the root, so a
            // whole chain of child requests is marked at once.
            set { if (Parent != null)  Parent.UserIsFinished = value;  userFinished = value; }
        }

        public object Context;
        public StreamWriter sw;
        public WebRequest wr;
        public string Player;
        public bool ForceUpdate;
        public bool GameAlreadyInDatabase;
        public int GameID;
        public int GameTypeID;
        /// <summary>
        /// Defaults to file time zero, which is earlier than any real download time.
        /// </summary>
        public DateTime LastDownload = DateTime.FromFileTime(0);
        string[] players = new string[] { };
        public DateTime DownloadStarted;
        public List<string> HasBeenViewed = new List<string>();

        public int PlaylistID;
        string CurrentDirectory;
        public float[] PlayerKpD = new float[] { };
        public string[] PlayerColors = new string[] { };
        public bool ReliableGame = true;
        public ReportStatus ReportStatusDelegate;
        public DataPurpose PurposeForThisRequest;

        /// <summary>
        /// Null for a root instance; the child constructor sets it to the request the child was
        /// built from.
        /// </summary>
        Data Parent;
        public bool CheckAll;

        public string[] Players
        {
            get
            {
                return players;
            }
            set
            {
                // Prevent account hijacking. If you create an account with the same name as someone in the game, this fixes it.
                players = Uniquify(value);
            }
        }

        /// <summary>
        /// Works in place and returns the same array. Empty names become "." and each later copy of
        /// an earlier name gets a "." appended, checked pairwise so repeats chain. For example
        /// ["A","A","A"] becomes ["A","A.","A."] after the first pass and ["A","A.","A.."] after
        /// the second, while ["",""] becomes [".",".."].
        /// </summary>
        public static string[] Uniquify(string[] value)
        {
            for (int i = 0; i < value.Length; i++)
            {
                if (value[i].Length == 0)
                    value[i] = ".";

                for (int j = i + 1; j < value.Length; j++)
                {
                    if (value[j].Length == 0)
                        value[j] = ".";
                    if (value[i] == value[j])
                        value[j] += ".";
                }
            }
            return value;
        }

        public string GameCacheDirectory
        {
            get
            {
                // The layout is Cache/<GameID mod 100>/<GameID> under the working directory, so
                // GameID 123456 lands in Cache/56/123456. The directory is created on every read,
                // and CreateDirectory does nothing when it already exists.
                string CacheDirectory = Path.Combine(Path.Combine(Path.Combine(CurrentDirectory, "Cache"), (GameID % 100).ToString()), GameID.ToString());
                Directory.CreateDirectory(CacheDirectory);
                return CacheDirectory;
            }
        }

        public Data(string CurrentDirectory)
        {
            Context = new object();
            lock (Items)
            {
                InstanceCount++;
                Items.Add(this);
            }
            this.CurrentDirectory = CurrentDirectory;
        }

        /// <summary>
        /// Builds a child request. Settings are copied from prev, while HasBeenViewed and sw are
        /// the same objects as prev's, so every request in the chain appends to one list and writes
        /// through one writer.
        /// </summary>
        public Data(Data prev, WebRequest wr, string URL, DataPurpose dp)
        {
            lock (this)
            {
                HasBeenViewed = prev.HasBeenViewed;
                sw = prev.sw;
                CheckAll = prev.CheckAll;
                CurrentDirectory = prev.CurrentDirectory;
                this.wr = wr;
                PurposeForThisRequest = dp;
                ForceUpdate = prev.ForceUpdate;
                PlaylistID = prev.PlaylistID;
                GameID = prev.GameID;
                Player = prev.Player;
                ReliableGame = prev.ReliableGame;
                ReportStatusDelegate = prev.ReportStatusDelegate;
                LastDownload = prev.LastDownload;
                Parent = prev;
                DownloadStarted = prev.DownloadStarted;

                // URL pieces are read as key=value pairs, and Substring(7) skips the six-letter
                // key and its '=' sign, so "gameid=987" gives GameID 987. Values from prev win,
                // because a piece is used only while GameID is 0 or Player is empty.
                char[] delimit = { '&', '?' };
                string[] SplitURL = URL.Split(delimit);
                foreach (string a in SplitURL)
                {
                    if (GameID == 0 && a.StartsWith("gameid", StringComparison.InvariantCultureIgnoreCase))
                        GameID = int.Parse(a.Substring(7));
                    if (Player == string.Empty && a.StartsWith("player", StringComparison.InvariantCultureIgnoreCase))
                        Player = a.Substring(7);
                }
                // The root's Context object is passed down, so every instance in a chain holds the
                // same one.
                Context = prev.Context;
                lock (Items)
                {
                    InstanceCount++;
                    Items.Add(this);
                }
            }
        }

        public delegate void ReportStatus(string Player, int Page, int PageCount, int GameID, Result Finished);

        public void LogLine(string Player, int Page, int PageCount, int GameID, Result Finished)
        {
            // An empty player name is reported under "Errored Games", and nothing is reported when
            // no delegate is set.
            if (ReportStatusDelegate != null)
                ReportStatusDelegate((Player.Length == 0) ? "Errored Games" : Player, Page, PageCount, GameID, Finished);
        }

        /// <summary>
        /// Only unregisters the instance; sw and wr are left untouched.
        /// </summary>
        public void Dispose()
        {
            lock (Items)
            {
                InstanceCount--;
                Items.Remove(this);
            }
        }
    }
}
