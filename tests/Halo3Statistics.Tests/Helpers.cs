using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using Mono.Data.Sqlite;
using Xunit;

namespace Halo3Statistics.Tests
{
    static class Helpers
    {
        public static string NewFolder()
        {
            // The "N" format gives 32 hex digits with no hyphens, so each call yields a new folder
            // name that holds no path separators.
            string folder = Path.Combine(Path.GetTempPath(), "h3test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>The data folder of a program run with HOME set to home.</summary>
        public static string DataFolder(string home)
        {
            return Path.Combine(home, ".local", "share", "Halo3Stats");
        }

        /// <summary>Starts the stats-site stand-in on a free loopback port, serving data.</summary>
        public static int StartSite(string data)
        {
            string file = Path.Combine(NewFolder(), "site.txt");
            File.WriteAllText(file, data);
            // Each call writes its data to a new folder of its own, so two sites started by one
            // test never share a file.
            return new StatsSite.Site(file).Start(0);
        }

        /// <summary>Runs the downloader as a user does, from its folder, and returns what it printed.</summary>
        public static string RunDownloader(string home, int port, params string[] args)
        {
            // The arguments are joined with single spaces and no quoting, so an argument that
            // holds a space reaches the downloader as two.
            ProcessStartInfo start = new ProcessStartInfo("mono", "Halo3StatisticsDownloader.exe " + string.Join(" ", args))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
            };
            start.EnvironmentVariables["HOME"] = home;
            // With XDG_DATA_HOME removed, the downloader's data folder falls under the HOME set
            // above, which is where DataFolder(home) looks for it.
            start.EnvironmentVariables.Remove("XDG_DATA_HOME");
            start.EnvironmentVariables["http_proxy"] = "http://127.0.0.1:" + port;
            using (Process process = Process.Start(start))
            {
                // Standard output is read to the end before waiting, because a child blocked on a
                // full output pipe would never exit; 120000 ms gives it two minutes.
                string output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(120000), "the downloader did not exit");
                return output;
            }
        }

        public static List<object[]> Query(string database, string sql, params object[] values)
        {
            List<object[]> rows = new List<object[]>();
            // FailIfMissing makes a wrong path throw instead of silently creating an empty
            // database that every query would find empty.
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + database + ";FailIfMissing=True"))
            {
                connection.Open();
                using (SqliteCommand command = new SqliteCommand(sql, connection))
                {
                    foreach (object value in values)
                        command.Parameters.Add(new SqliteParameter { Value = value });
                    using (SqliteDataReader reader = command.ExecuteReader())
                        while (reader.Read())
                        {
                            object[] row = new object[reader.FieldCount];
                            reader.GetValues(row);
                            rows.Add(row);
                        }
                }
            }
            return rows;
        }

        public static object Scalar(string database, string sql, params object[] values)
        {
            // Takes the first column of the first row; a query that returns no rows throws here
            // instead of returning null.
            return Query(database, sql, values)[0][0];
        }

        /// <summary>
        /// Download in the viewer tests puts this text ahead of the games, so every site it starts
        /// also serves these weapon and medal lines.
        /// </summary>
        public const string WeaponsAndMedals = "weapon|Battle Rifle|A burst rifle\nweapon|Magnum|A sidearm\n"
            + "medal|headshot|Headshot|A kill by a headshot\nmedal|double_kill|Double Kill|Two kills at once\n";

        /// <summary>
        /// count free-for-all games of Alpha and Bravo, one a day back from start, ids from firstId,
        /// on two maps by turns.
        /// </summary>
        public static string FreeForAll(int firstId, int count, DateTime start, string flags = "")
        {
            StringBuilder data = new StringBuilder();
            for (int i = 0; i < count; i++)
            {
                int id = firstId + i;
                // Dates go through the en-US "G" pattern so the text is the same on any machine
                // culture; even i gives Guardian and odd i Foundry, so firstId 1000 and count 4
                // give games 1000 to 1003 on Guardian, Foundry, Guardian, Foundry.
                data.AppendFormat("game|{0}|{1}|Slayer|{2}|Lone Wolves|0:10:00|Kills|Deaths{3}\n", id, start.AddDays(-i).ToString("G", new CultureInfo("en-US")), i % 2 == 0 ? "Guardian" : "Foundry", flags);
                data.AppendFormat("player|{0}|Alpha|3a5f9e|1|15|15|2|5|0|0|4|15|5|Battle Rifle:12,Magnum:3|headshot:4,double_kill:1|Bravo:15\n", id);
                data.AppendFormat("player|{0}|Bravo|e8e8e8|2|5|5|1|15|1|0|1|5|15|Magnum:5|headshot:1|Alpha:5\n", id);
            }
            return data.ToString();
        }

        /// <summary>A team game: Alpha places second on the winning red team, Bravo first on blue.</summary>
        public const string TeamGame = "game|500|12/5/2008 8:00:00 PM|Team Slayer|Guardian|Team Slayer|0:12:00|Kills|Assists\n"
            + "team|500|Red Team|c61f1f|1|50\nteam|500|Blue Team|172fb5|2|40\n"
            + "player|500|Alpha|c61f1f|2|20|20|3|8|0|0|6|20|3|Battle Rifle:20|headshot:6|Bravo:12,Delta:8\n"
            + "player|500|Charlie|c61f1f|3|30|30|1|9|0|0|2|30|1|Magnum:30|double_kill:2|Bravo:15,Delta:15\n"
            + "player|500|Bravo|172fb5|1|25|25|0|10|0|0|5|25|0|Battle Rifle:25|headshot:5|Alpha:10,Charlie:15\n"
            + "player|500|Delta|172fb5|4|15|15|4|40|2|1|1|15|4|Magnum:15||Alpha:8,Charlie:7\n";
    }
}
