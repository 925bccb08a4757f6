/*
 * Prepares a per-user "Halo3Stats" folder under local application data, copying the template
 * database CleanStats.mdb there from the working directory on first run or whenever the working
 * directory's copy has a newer write time. It then reads the switches into locals and flags on a
 * Data object and checks that a database and either a game or a player were given. A missing named
 * database is created from the template, and a game number takes priority over a player. Main then
 * polls Data.InstanceCount until it drops to one and sets Data.Cancel. All console output goes
 * through a shared lock.
 */
using System;
using System.Threading;
using System.IO;
using System.Reflection;

namespace Halo3StastisticsDownloader
{
	class Console
	{
		/// <summary>
		/// Shared by WriteLine and LogError. C# locks are reentrant, so LogError can call WriteLine
		/// while holding the lock, and its three lines stay together.
		/// </summary>
		static private Object outputLock = new Object();

		static void Main(string[] args)
		{
			try
			{
				string baseDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Halo3Stats");

				if (!Directory.Exists(baseDir))
				{
					Directory.CreateDirectory(baseDir);
				}
				if (!Directory.Exists(Path.Combine(baseDir, "Cache")))
				{
					Directory.CreateDirectory(Path.Combine(baseDir, "Cache"));
				}
				if (!File.Exists(Path.Combine(baseDir, "CleanStats.mdb")))
				{
					File.Copy(Path.Combine(Environment.CurrentDirectory, "CleanStats.mdb"),
						Path.Combine(baseDir, "CleanStats.mdb"), true);
				}
				else
				{
					// A positive comparison means the working-directory copy is newer, so the
					// user's template is overwritten with it.
					if (new FileInfo(Path.Combine(Environment.CurrentDirectory, "CleanStats.mdb")).LastWriteTime.CompareTo(new FileInfo(Path.Combine(baseDir, "CleanStats.mdb")).LastWriteTime) > 0)
					{
						File.Copy(Path.Combine(Environment.CurrentDirectory, "CleanStats.mdb"),
							Path.Combine(baseDir, "CleanStats.mdb"), true);
					}
				}

				WriteLine("Halo 3 Statistics Tracker. v" + Assembly.GetExecutingAssembly().GetName().Version.ToString());
				WriteLine("http://www.dalralin.com/HaloStatTracker");

				// Execution continues after the usage text. With no arguments the database check
				// below then reports the error and returns.
				if (args.Length == 0)
				{
					WriteLine("Pass the following parameters for command-line execution:");
					WriteLine("  /Database [Database]  The name of the database to populate.");
					WriteLine("  /Player   [Player]    The name of the player to retrieve data for.");
					WriteLine("  /Game     [GameID]    The game # to retrieve.");
					WriteLine("  /ForceUpdate          Forces an update to games already in the database.");
					WriteLine("  /CheckAll             Checks all games for existence, not just latest games");
					WriteLine("  /ThreadCount [count]  The number of threads to use for downloading.");
					WriteLine("\nTypical usage:");
					WriteLine("  Halo3StatisticsDownloader.exe /Database MyFriends /Player MasterChief");
				}
				Data data = new Data(baseDir);


				string database = "";
				string player = "";
				int game = 0;
				int threadCount = 10;

				for (int i = 0; i < args.Length; i++)
				{
					string parm = args[i];

					switch (parm.ToUpper())
					{
						case "/DATABASE":
							// Consumes the next argument as the value; a trailing switch with no
							// value throws IndexOutOfRangeException, which the catch below reports
							// as an invalid command line.
							database = args[++i];
							// The ".mdb" suffix is stripped case-insensitively because it is
							// appended again later, so "Friends.MDB" becomes "Friends".
							if (database.ToUpper().EndsWith(".MDB"))
								database = database.Substring(0, database.Length - 4);
							break;
						case "/PLAYER":
							player = args[++i];
							break;
						case "/GAME":
							// A non-numeric value throws FormatException, reported as an invalid
							// command line; a value of zero counts as no game given.
							game = int.Parse(args[++i]);
							break;
						case "/FORCEUPDATE":
							data.ForceUpdate = true;
							break;
						case "/CHECKALL":
							data.CheckAll = true;
							break;
						case "/THREADCOUNT":
							threadCount = int.Parse(args[++i]);
							break;
					}
				}
				if (database == string.Empty)
				{
					System.Console.WriteLine("\n\nInvalid command line: You must specify a database.");
					return;
				}
				// A game of zero or below and an empty player leave nothing to download.
				if (game == 0 && player == string.Empty)
				{
					System.Console.WriteLine("\n\nInvalid command line: You must specify either a game, or a player, to download.");
					return;
				}

				// Copying with overwrite false only happens when the file is absent, so an
				// existing database keeps its data.
				if (!File.Exists(Path.Combine(baseDir, database) + ".mdb"))
				{
					File.Copy(Path.Combine(baseDir, "CleanStats.mdb"),
						Path.Combine(baseDir, database) + ".mdb", false);
				}

				Downloader downloader = new Downloader(database, threadCount);

				if (game > 0)
				{
					// Clears any player given, because in game mode the player switch is ignored.
					data.Player = "";
					downloader.DownloadGame(game, data);
				}
				else
				{
					downloader.DownloadUser(player, data);
				}

				// spin while we wait until all threads are done
				while (Data.InstanceCount > 1)
				{
					Thread.Sleep(500);
				}
				// The pool's threads run until cancelled, as when the viewer's Download form closes.
				Data.Cancel = true;
			}
			catch (System.Security.SecurityException)
			{
				WriteLine("If you are running this from a network share, this is not supported.");
			}
			catch (IndexOutOfRangeException)
			{
				System.Console.WriteLine("\n\nInvalid command line: A switch is missing its value.");
			}
			catch (FormatException)
			{
				System.Console.WriteLine("\n\nInvalid command line: A number is not valid.");
			}
		}

		static public void WriteLine(string line)
		{
			lock (outputLock)
			{
				// With a nonzero count each line is tagged, so with three instances "Done" prints
				// as "3:Done".
				if (Data.InstanceCount == 0)
				{
					System.Console.WriteLine(line);
				}
				else
				{
					System.Console.WriteLine(Data.InstanceCount + ":" + line);
				}
			}
		}

		static public void LogError(string Message, Exception ex)
		{
			lock (outputLock)
			{
				WriteLine(Message);
				WriteLine(ex.ToString());
				WriteLine("---------------");

				try
				{
					// The folder path is rebuilt here rather than taken from Main. It is the same
					// folder, so errors land beside the databases.
					using (StreamWriter sw = File.AppendText(Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Halo3Stats"), "Errors.txt")))
					{
						sw.WriteLine(DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToLongTimeString());
						sw.WriteLine(Message);
						sw.WriteLine(ex.ToString());
						sw.WriteLine("---------------");
						sw.Flush();
						sw.Close();
					}
				}
				catch (Exception)
				{
					// We don't care if error logging fails!
				}
			}
		}
	}
}
