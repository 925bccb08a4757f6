// Stand-in for the game's statistics web site, which is gone: a small HTTP server that serves the
// two pages the downloader reads, a player's list of games (PlayerStatsHalo3.aspx?player=NAME,
// 25 games a page) and one game's statistics (GameStatsHalo3.aspx?gameid=N), rendered from a text
// data file (see sample.txt for its format). Anything else is answered with 404. The markup is
// what the patterns in RegexHelper read. Point the downloader at it with
// http_proxy=http://127.0.0.1:PORT; it then gets every request, with the whole URL in the request
// line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace StatsSite
{
    public class Site
    {
        class Game
        {
            public string[] Fields;
            public List<string[]> Teams = new List<string[]>();
            public List<string[]> Players = new List<string[]>();
            public DateTime Date;
        }

        static readonly CultureInfo American = new CultureInfo("en-US", false);
        readonly Dictionary<string, string> weapons = new Dictionary<string, string>();
        readonly Dictionary<string, string[]> medals = new Dictionary<string, string[]>();
        readonly Dictionary<string, Game> games = new Dictionary<string, Game>();
        TcpListener listener;

        public Site(string dataFile)
        {
            foreach (string line in File.ReadAllLines(dataFile))
            {
                if (line.Trim().Length == 0 || line.StartsWith("#"))
                    continue;
                string[] f = line.Split('|');
                switch (f[0])
                {
                    case "weapon": weapons[f[1]] = f[2]; break;
                    case "medal": medals[f[1]] = f; break;
                    case "game": games[f[1]] = new Game { Fields = f, Date = DateTime.Parse(f[2], American) }; break;
                    case "team": games[f[1]].Teams.Add(f); break;
                    case "player": games[f[1]].Players.Add(f); break;
                }
            }
        }

        public int Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        public void Stop()
        {
            listener.Stop();
        }

        void Listen()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Answer(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
                // Stopped.
            }
            catch (ObjectDisposedException)
            {
            }
        }

        void Answer(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                string[] request = (reader.ReadLine() ?? "").Split(' ');
                while (!string.IsNullOrEmpty(reader.ReadLine()))
                {
                }
                string page = request.Length > 1 ? Page(request[1]) : null;
                byte[] body = Encoding.UTF8.GetBytes(page ?? "<html><body>Not found</body></html>");
                string head = string.Format("HTTP/1.1 {0}\r\nContent-Type: text/html; charset=utf-8\r\nContent-Length: {1}\r\nConnection: close\r\n\r\n",
                    page == null ? "404 Not Found" : "200 OK", body.Length);
                byte[] headBytes = Encoding.ASCII.GetBytes(head);
                stream.Write(headBytes, 0, headBytes.Length);
                stream.Write(body, 0, body.Length);
            }
        }

        /// <summary>
        /// The page for a request target (the whole URL in proxy form, or only its path), or null.
        /// </summary>
        string Page(string target)
        {
            int q = target.IndexOf('?');
            string path = q < 0 ? target : target.Substring(0, q);
            Dictionary<string, string> query = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (q >= 0)
                foreach (string pair in target.Substring(q + 1).Split('&'))
                {
                    int eq = pair.IndexOf('=');
                    if (eq > 0)
                        query[pair.Substring(0, eq)] = Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
                }
            string player, gameId, pageNumber;
            if (path.EndsWith("/Stats/PlayerStatsHalo3.aspx", StringComparison.OrdinalIgnoreCase) && query.TryGetValue("player", out player))
                return ListPage(player, query.TryGetValue("ctl00_mainContent_bnetpgl_recentgamesChangePage", out pageNumber) ? int.Parse(pageNumber) : 1);
            if (path.EndsWith("/Stats/GameStatsHalo3.aspx", StringComparison.OrdinalIgnoreCase) && query.TryGetValue("gameid", out gameId)
                && games.ContainsKey(gameId) && !games[gameId].Fields.Contains("missing"))
                return GamePage(games[gameId]);
            return null;
        }

        string ListPage(string player, int page)
        {
            List<Game> played = games.Values
                .Where(g => g.Players.Any(p => string.Equals(p[2], player, StringComparison.OrdinalIgnoreCase)))
                .OrderByDescending(g => g.Date).ToList();
            int pageCount = Math.Max(1, (played.Count + 24) / 25);
            StringBuilder html = new StringBuilder();
            html.AppendFormat("<html><body>\n<h1>Recent games of {0}</h1>\n", player);
            if (pageCount > 1)
                html.AppendFormat("<div class=\"pager\">Displaying page {0} of {1}</div>\n", page, pageCount);
            html.Append("<table class=\"games\">\n");
            foreach (Game g in played.Skip((page - 1) * 25).Take(25))
                html.AppendFormat("<tr><td class=\"game\"><a href=\"GameStatsHalo3.aspx?gameid={0}\">{1} on {2}</a></td><td>{3}</td><td>{4}</td></tr>\n",
                    g.Fields[1], g.Fields[3], g.Fields[4], g.Date.ToString("G", American),
                    g.Fields.Contains("unreliable") ? "unreliable" : "<a class=\"preview\">preview</a>");
            html.Append("</table>\n<div class=\"summary_container\"></div>\n</body></html>\n");
            return html.ToString();
        }

        /// <summary>The items of a comma-separated field of a player record (see sample.txt).</summary>
        static string[] List(string field)
        {
            return field.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        }

        static string Rank(string rank)
        {
            int n;
            if (!int.TryParse(rank, out n))
                return rank;
            return rank + (n % 100 / 10 == 1 ? "th" : n % 10 == 1 ? "st" : n % 10 == 2 ? "nd" : n % 10 == 3 ? "rd" : "th");
        }

        static string Gamertag(string section, int row, string name)
        {
            return string.Format("<a id=\"ctl00_mainContent_bnetpgd_{0}_ctl{1:00}_hlGamertag\" href=\"/Stats/PlayerStatsHalo3.aspx?player={2}\">{3}</a>",
                section, row, Uri.EscapeDataString(name), name);
        }

        string GamePage(Game g)
        {
            string[] f = g.Fields;
            StringBuilder html = new StringBuilder();
            html.AppendFormat("<html><body>\n<h1>Game #{0}</h1>\n", f[1]);
            if (f.Contains("disabled"))
            {
                html.Append("<div id=\"ctl00_mainContent_bnetpgd_pnlDisabledStats\">The statistics of this game are not available.</div>\n</body></html>\n");
                return html.ToString();
            }
            html.AppendFormat("<ul class=\"summary\"><li>{0} on {1}</li><li>Playlist - {2}</li><li>{3}</li><li>Length: {4}</li></ul>\n",
                f[3], f[4], f[5], g.Date.ToString("g", American), f[6]);

            html.Append("<div id=\"ctl00_mainContent_bnetpgd_pnlOverview\"><table>\n");
            List<string[]> players = new List<string[]>();
            foreach (string[] team in g.Teams)
            {
                html.AppendFormat("<tr><td style=\"background-color:#{0};\" height=\"20\" class=\"name\">{1}</td><td class=\"colB\">{2}</td><td class=\"colLast\">{3}</td></tr>\n",
                    team[3], team[2], Rank(team[4]), team[5]);
                players.AddRange(g.Players.Where(p => p[3] == team[3]));
            }
            players.AddRange(g.Players.Where(p => !players.Contains(p)));
            for (int i = 0; i < players.Count; i++)
                html.AppendFormat("<tr class=\"PlayerDetails\"><td style=\"background-color:#{0};\">{1}</td><td class=\"colB\">{2}</td><td class=\"colLast\">{3}</td></tr>\n",
                    players[i][3], Gamertag("rptPlayers", i, players[i][2]), Rank(players[i][4]), players[i][5]);
            html.Append("</table></div>\n");

            html.Append("<div class=\"top_medals_cont\">\n");
            foreach (string image in players.SelectMany(p => List(p[15])).Select(m => m.Split(':')[0]).Distinct())
                html.AppendFormat("<div class=\"medal\"><img src=\"/images/medals/thumbs/{0}25.gif\" /><div class=\"title\">{1}</div><div class=\"description\">{2}</div></div>\n",
                    image, medals[image][2], medals[image][3]);
            html.Append("</div>\n<div id=\"ctl00_mainContent_bnetpgd_pnlFiles\"></div>\n");

            html.Append("<div id=\"ctl00_mainContent_bnetpgd_pnlKills\" style=\"display:none\"><table>\n");
            for (int i = 0; i < players.Count; i++)
            {
                string[] p = players[i];
                int spread = int.Parse(p[6]) - int.Parse(p[8]);
                html.AppendFormat("<tr id=\"ctl00_mainContent_bnetpgd_kills_ctl{0:00}_row\"><td>{1}<span class=\"num\">1</span></td><td>{2}</td><td>{3}</td><td>{4}</td><td>{5}</td><td>{6}</td><td>{7}</td><td class=\"colLast\">{8}</td></tr>\n",
                    i, Gamertag("kills", i, p[2]), p[6], p[7], p[8], spread > 0 ? "+" + spread : spread.ToString(), p[9], p[10], p[5]);
            }
            html.Append("</table></div>\n");

            html.Append("<div id=\"ctl00_mainContent_bnetpgd_pnlBreakdown\" style=\"display:none\"><table>\n");
            for (int i = 0; i < players.Count; i++)
            {
                string[] p = players[i];
                string[][] used = List(p[14]).Select(w => w.Split(':')).ToArray();
                int weaponKills = used.Sum(w => int.Parse(w[1]));
                html.AppendFormat("<tr id=\"ctl00_mainContent_bnetpgd_breakdown_ctl{0:00}_row\"><td>{1}<span class=\"num\">1</span></td><td>{2}</td><td>0</td><td>0</td><td>0</td><td>{3}</td><td class=\"weapons\">\n",
                    i, Gamertag("breakdown", i, p[2]), weaponKills, Math.Max(0, int.Parse(p[6]) - weaponKills));
                foreach (string[] w in used)
                    html.AppendFormat("<div class=\"wl\"><img src=\"/images/weapons/{0}.gif\" alt=\"{1}\" /><span class=\"wl_name\">{2}</span><span class=\"wl_kill\">{3}</span></div>\n",
                        w[0].Replace(' ', '_'), weapons[w[0]], w[0], w[1]);
                if (used.Length > 0)
                {
                    string[] carnage = used.OrderByDescending(w => int.Parse(w[1])).First();
                    html.AppendFormat("<div class=\"wep_kills\"><img src=\"/images/weapons/{0}.gif\" alt=\"{1}\" /></div>\n", carnage[0].Replace(' ', '_'), carnage[0]);
                }
                html.Append("</td></tr>\n");
            }
            html.Append("</table></div>\n");

            html.Append("<div id=\"ctl00_mainContent_bnetpgd_pnlFieldStats\" style=\"display:none\"><table>\n<tr>");
            foreach (string heading in new[] { "Player", "Headshots", f[7], f[8], "Medals", "Kills vs" })
                html.AppendFormat("<th class=\"table_heading\">{0}</th>", heading);
            html.Append("</tr>\n");
            for (int i = 0; i < players.Count; i++)
            {
                string[] p = players[i];
                html.AppendFormat("<tr id=\"ctl00_mainContent_bnetpgd_fieldstats_ctl{0:00}_row\"><td>{1}<span class=\"num\">1</span></td><td class=\"col\">{2}</td><td class=\"col\">{3}</td><td class=\"col\">{4}</td><td class=\"col\">{5}</td><td class=\"vs\">",
                    i, Gamertag("fieldstats", i, p[2]), p[11], p[12], p[13], List(p[15]).Sum(m => int.Parse(m.Split(':')[1])));
                foreach (string[] vs in List(p[16]).Select(v => v.Split(':')))
                    html.AppendFormat("<div class=\"vs_row_player\">{0}:</div><div class=\"vs_row_count\">x {1} </div>", vs[0], vs[1]);
                html.Append("</td></tr>\n");
            }
            html.Append("</table></div>\n<div id=\"ctl00_mainContent_bnetpgd_pnlGameViewer\"></div>\n");

            html.Append("<div class=\"rptPopOver_container\">\n");
            foreach (string[] p in players)
            {
                html.AppendFormat("<div class=\"popover\"><div class=\"largest\"><a href=\"/Stats/PlayerStatsHalo3.aspx?player={0}\">{1}</a></div>\n", Uri.EscapeDataString(p[2]), p[2]);
                foreach (string[] m in List(p[15]).Select(m => m.Split(':')))
                    html.AppendFormat("<div class=\"m\"><img src=\"/images/medals/{0}40.gif\" /><span class=\"count\">{1}</span></div>\n", m[0], m[1]);
                html.Append("<div class=\"tod\">Tool of Destruction</div></div>\n");
            }
            html.Append("</div>\n<div class=\"footer\"></div>\n</body></html>\n");
            return html.ToString();
        }
    }

    static class Program
    {
        /// <summary>
        /// StatsSite.exe DATAFILE [PORT]: serves on 127.0.0.1 (PORT 0 or none picks a free one)
        /// until it is stopped.
        /// </summary>
        static void Main(string[] args)
        {
            Site site = new Site(args[0]);
            int port = site.Start(args.Length > 1 ? int.Parse(args[1]) : 0);
            Console.WriteLine("Listening on http://127.0.0.1:{0}/", port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
