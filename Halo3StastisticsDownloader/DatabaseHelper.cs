/*
 * Stores downloaded game statistics in a relational database over one shared OLE DB connection,
 * using prepared parameterized commands built once in the constructor and reused on every call.
 * Each stored value keeps an error counter: a game row starts at 1 when inserted, goes up by one
 * on each later write or retry, and drops to 0 when finished. GameErrors returns the games whose
 * counter is between 1 and 9. Per-player rows for medals, weapon kills, player-versus-player kills
 * and field stats are written by AddOrUpdate methods, where the caller chooses insert or update.
 * Commands keep their parameter values between calls, so calls on one instance must not overlap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.OleDb;

namespace Halo3StastisticsDownloader
{
    /// <summary>
    /// Holds one connection and about two dozen prepared commands for its whole lifetime; every
    /// public method fills a command's parameters by index and then executes it.
    /// </summary>
    class DatabaseHelper
    {
        /// <summary>
        /// Passed in by the caller and shared with every command and lookup object; this class
        /// never opens or closes it.
        /// </summary>
        private OleDbConnection Connection;

        /// <summary>
        /// Each command is created once and reused, so its parameter values stay from the previous
        /// call until the next method overwrites them.
        /// </summary>
        private OleDbCommand cmdGameExists;
        private OleDbCommand cmdGameExistsErrorsCount;
        private OleDbCommand cmdGameAdd;
        private OleDbCommand cmdGameUpdate;
        private OleDbCommand cmdGameFinish;
        private OleDbCommand cmdGameUpdateErrorCount;

        private OleDbCommand cmdPlayerDownloading;
        private OleDbCommand cmdPlayerLastDownload;
        private OleDbCommand cmdPlayerGameAdd;
        private OleDbCommand cmdPlayerGameUpdate;
        private OleDbCommand cmdPlayerGameExists;
        private OleDbCommand cmdPlayerGameContributionUpdate;
        private OleDbCommand cmdPlayerGameErrors;

        private OleDbCommand cmdPlayerMedalExists;
        private OleDbCommand cmdPlayerMedalAdd;
        private OleDbCommand cmdPlayerMedalUpdate;

        private OleDbCommand cmdPlayerWeaponExists;
        private OleDbCommand cmdPlayerWeaponAdd;
        private OleDbCommand cmdPlayerWeaponUpdate;

        private OleDbCommand cmdPlayervsPlayerExists;
        private OleDbCommand cmdPlayervsPlayerAdd;
        private OleDbCommand cmdPlayervsPlayerUpdate;

        private OleDbCommand cmdPlayerFieldStatsExists;
        private OleDbCommand cmdPlayerFieldStatsAdd;
        private OleDbCommand cmdPlayerFieldStatsUpdate;

        /// <summary>
        /// Lookup objects built on the same connection and exposed for callers; this class only
        /// constructs them and does not use them.
        /// </summary>
        public MapLookup Maps;
        public PlaylistLookup Playlists;
        public GameTypeLookup GameTypes;
        public PlayerLookup Players;
        public ColorLookup Colors;
        public MedalLookup Medals;
        public WeaponLookup Weapons;
        public FieldStatsLookup FieldStats;

        /// <summary>
        /// The connection must already be open, because OleDbCommand.Prepare, called by every
        /// Create method, throws on a closed connection.
        /// </summary>
        public DatabaseHelper(OleDbConnection Connection)
        {
            this.Connection = Connection;

            Maps = new MapLookup(this.Connection);
            Playlists = new PlaylistLookup(this.Connection);
            GameTypes = new GameTypeLookup(this.Connection);
            Players = new PlayerLookup(this.Connection);
            Colors = new ColorLookup(this.Connection);
            Medals = new MedalLookup(this.Connection);
            Weapons = new WeaponLookup(this.Connection);
            FieldStats = new FieldStatsLookup(this.Connection);

            // Each Create method only sets its own command fields, so their order here does not
            // matter, but all must run before any public method is used.
            CreateGameQueries();
            CreatePlayerQueries();
            CreatePlayerGameQueries();
            CreatePlayerMedalQueries();
            CreatePlayerWeaponQueries();
            CreatePlayervsPlayerQueries();
            CreatePlayerFieldStatsQueries();

        }

        #region Game
        /// <summary>
        /// Builds the game-level commands; the bracketed names in the SQL that are not columns act
        /// as parameters.
        /// </summary>
        private void CreateGameQueries()
        {
            //Game Queries
            cmdGameExists = new OleDbCommand("Select ErrorCount from Games where GameID = [ID] and GameTypeID is not null;", Connection);
            // OLE DB binds parameters by position, not by name, so the order of the Add calls must
            // match the order in which placeholders appear in the SQL text.
            cmdGameExists.Parameters.Add(new OleDbParameter("ID", OleDbType.Integer));
            cmdGameExists.Prepare();

            cmdGameExistsErrorsCount = new OleDbCommand("Select ErrorCount from Games where GameID = [ID];", Connection);
            cmdGameExistsErrorsCount.Parameters.Add(new OleDbParameter("ID", OleDbType.Integer));
            cmdGameExistsErrorsCount.Prepare();

            // An INSERT with a SELECT and no FROM inserts exactly one row from the parameter
            // values, and the literal 1 stores every new game with an error counter of 1 until
            // GameFinish clears it.
            cmdGameAdd = new OleDbCommand(@"INSERT INTO Games ( GameID, [Date], GameTypeID, MapID, PlaylistID, Duration, Reliable, ErrorCount )
                                              SELECT [nGameID], [dDate], [nGameTypeID], [nMapID], [nPlaylistID], [nDuration], [bReliable], 1;", Connection);
            cmdGameAdd.Parameters.Add(new OleDbParameter("nGameID", OleDbType.Integer));
            cmdGameAdd.Parameters.Add(new OleDbParameter("dDate", OleDbType.Date));
            cmdGameAdd.Parameters.Add(new OleDbParameter("nGameTypeID", OleDbType.Integer));
            cmdGameAdd.Parameters.Add(new OleDbParameter("nMapID", OleDbType.Integer));
            cmdGameAdd.Parameters.Add(new OleDbParameter("nPlaylistID", OleDbType.Integer));
            cmdGameAdd.Parameters.Add(new OleDbParameter("nDuration", OleDbType.Integer));
            cmdGameAdd.Parameters.Add(new OleDbParameter("bReliable", OleDbType.Boolean));
            cmdGameAdd.Prepare();

            // Rewrites every descriptive column of an existing game and sets its error counter in
            // the same statement.
            cmdGameUpdate = new OleDbCommand("UPDATE Games SET Games.[Date] = [dDate], GameTypeID = [nGameTypeID], Games.MapID = [nMapID], Games.PlaylistID = [nPlaylistID], Games.Duration = [nDuration], Games.Reliable = [bReliable], Games.ErrorCount = [nErrorCount] WHERE Games.GameID=[nGameID];", Connection);

            // The parameters are added in placeholder order, which is why nGameID comes last even
            // though it is the key.
            cmdGameUpdate.Parameters.Add(new OleDbParameter("dDate", OleDbType.Date));
            cmdGameUpdate.Parameters.Add(new OleDbParameter("nGameTypeID", OleDbType.Integer));
            cmdGameUpdate.Parameters.Add(new OleDbParameter("nMapID", OleDbType.Integer));
            cmdGameUpdate.Parameters.Add(new OleDbParameter("nPlaylistID", OleDbType.Integer));
            cmdGameUpdate.Parameters.Add(new OleDbParameter("nDuration", OleDbType.Integer));
            cmdGameUpdate.Parameters.Add(new OleDbParameter("bReliable", OleDbType.Boolean));
            cmdGameUpdate.Parameters.Add(new OleDbParameter("nErrorCount", OleDbType.Integer));
            cmdGameUpdate.Parameters.Add(new OleDbParameter("nGameID", OleDbType.Integer));
            cmdGameUpdate.Prepare();

            // Changes only the error counter, leaving the game's other columns untouched.
            cmdGameUpdateErrorCount = new OleDbCommand("Update Games SET Games.ErrorCount = [nErrorCount] where GameID = [nGameID];", Connection);
            cmdGameUpdateErrorCount.Parameters.Add(new OleDbParameter("nErrorCount", OleDbType.Integer));
            cmdGameUpdateErrorCount.Parameters.Add(new OleDbParameter("nGameID", OleDbType.Integer));
            cmdGameUpdateErrorCount.Prepare();

            // A counter of 0 is what keeps a game out of the error query built in
            // CreatePlayerQueries.
            cmdGameFinish = new OleDbCommand(@"UPDATE Games SET Games.ErrorCount = 0
                                                 WHERE Games.GameID=[nGameID];", Connection);
            cmdGameFinish.Parameters.Add(new OleDbParameter("nGameID", OleDbType.Integer));
            cmdGameFinish.Prepare();
        }

        /// <summary>
        /// Returns whether a game row exists and reports its stored error counter. ErrorCount is
        /// set to 0 before any query, so on a false result it is always 0.
        /// </summary>
        public bool GameExists(int GameID, bool ErroredGamesCount, out int ErrorCount)
        {
            ErrorCount = 0;

            object ResultErrorCount = null;
            // With ErroredGamesCount false, the query also requires GameTypeID to be non-null. A
            // bare placeholder row from GameAdd(int) then counts as not existing, but it does
            // count when ErroredGamesCount is true.
            if (ErroredGamesCount)
            {
                cmdGameExistsErrorsCount.Parameters[0].Value = GameID;
                ResultErrorCount = cmdGameExistsErrorsCount.ExecuteScalar();
            }
            else
            {
                cmdGameExists.Parameters[0].Value = GameID;
                ResultErrorCount = cmdGameExists.ExecuteScalar();
            }

            // ExecuteScalar returns null when no row matches, which is how absence is detected
            // here.
            if (ResultErrorCount == null)
            {
                return false;
            }
            else
            {
                ErrorCount = (int)ResultErrorCount;
                return true;
            }
        }

        /// <summary>
        /// Inserts a placeholder game that has only its ID, with every other column null and the
        /// error counter at 1. Parameters 1 to 6 must be reset to DBNull because the shared command
        /// still holds values from any earlier full insert.
        /// </summary>
        public void GameAdd(int GameID)
        {
            cmdGameAdd.Parameters[0].Value = GameID;
            cmdGameAdd.Parameters[1].Value = DBNull.Value;
            cmdGameAdd.Parameters[2].Value = DBNull.Value;
            cmdGameAdd.Parameters[3].Value = DBNull.Value;
            cmdGameAdd.Parameters[4].Value = DBNull.Value;
            cmdGameAdd.Parameters[5].Value = DBNull.Value;
            cmdGameAdd.Parameters[6].Value = DBNull.Value;
            cmdGameAdd.ExecuteNonQuery();
        }

        /// <summary>
        /// Inserts a fully described game; like every insert through cmdGameAdd, its error counter
        /// starts at 1.
        /// </summary>
        public void GameAdd(int GameID, DateTime Date, int GameTypeID, int MapID, int PlaylistID, int Duration, bool Reliable)
        {
            cmdGameAdd.Parameters[0].Value = GameID;
            cmdGameAdd.Parameters[1].Value = Date;
            cmdGameAdd.Parameters[2].Value = GameTypeID;
            cmdGameAdd.Parameters[3].Value = MapID;
            cmdGameAdd.Parameters[4].Value = PlaylistID;
            cmdGameAdd.Parameters[5].Value = Duration;
            cmdGameAdd.Parameters[6].Value = Reliable;
            cmdGameAdd.ExecuteNonQuery();
        }

        /// <summary>
        /// Stores the passed counter plus one, so the caller passes the value it last read. For
        /// example, passing 9 stores 10, and from then on GameErrors no longer returns that game.
        /// </summary>
        public void GameUpdateErrorCount(int GameID, int ErrorCount)
        {
            cmdGameUpdateErrorCount.Parameters[0].Value = ErrorCount + 1;
            cmdGameUpdateErrorCount.Parameters[1].Value = GameID;
            cmdGameUpdateErrorCount.ExecuteNonQuery();
        }

        /// <summary>
        /// Overwrites all details of an existing game and, like GameUpdateErrorCount, stores
        /// ErrorCount + 1 rather than the value passed. If no row has that GameID, the update
        /// changes nothing.
        /// </summary>
        public void GameUpdate(int GameID, DateTime Date, int GameTypeID, int MapID, int PlaylistID, int Duration, bool Reliable, int ErrorCount)
        {
            cmdGameUpdate.Parameters[0].Value = Date;
            cmdGameUpdate.Parameters[1].Value = GameTypeID;
            cmdGameUpdate.Parameters[2].Value = MapID;
            cmdGameUpdate.Parameters[3].Value = PlaylistID;
            cmdGameUpdate.Parameters[4].Value = Duration;
            cmdGameUpdate.Parameters[5].Value = Reliable;
            cmdGameUpdate.Parameters[6].Value = ErrorCount + 1;
            cmdGameUpdate.Parameters[7].Value = GameID;
            cmdGameUpdate.ExecuteNonQuery();
        }

        /// <summary>
        /// Sets the error counter to 0, marking the game as fully stored so GameErrors skips it.
        /// </summary>
        public void GameFinish(int GameID)
        {
            cmdGameFinish.Parameters[0].Value = GameID;
            cmdGameFinish.ExecuteNonQuery();
        }

        #endregion

        #region Player
        /// <summary>
        /// Builds the player commands and the error-scan query; that query takes no parameters.
        /// </summary>
        private void CreatePlayerQueries()
        {
            cmdPlayerDownloading = new OleDbCommand("UPDATE Players SET LastDownload = [dDate] WHERE Players.PlayerID=[nPlayerID];", Connection);

            cmdPlayerDownloading.Parameters.Add(new OleDbParameter("dDate", OleDbType.Date));
            cmdPlayerDownloading.Parameters.Add(new OleDbParameter("nPlayerID", OleDbType.Integer));
            cmdPlayerDownloading.Prepare();

            cmdPlayerLastDownload = new OleDbCommand("Select LastDownload From Players WHERE Players.PlayerID=[nPlayerID];", Connection);
            cmdPlayerLastDownload.Parameters.Add(new OleDbParameter("nPlayerID", OleDbType.Integer));
            cmdPlayerLastDownload.Prepare();

            // The range 1 to 9 picks games that were started but not finished and have been tried
            // fewer than ten times. A game at 0 is finished, and one at 10 or more is no longer
            // retried.
            cmdPlayerGameErrors = new OleDbCommand("SELECT Games.GameID FROM Games WHERE Games.[ErrorCount]>0 AND Games.[ErrorCount]<10;", Connection);
            cmdPlayerGameErrors.Prepare();
        }

        /// <summary>
        /// Runs the error-scan query and collects every matching GameID into a new list; it returns
        /// an empty list when none match.
        /// </summary>
        public List<int> GameErrors()
        {
            List<int> GameIDs = new List<int>();

            OleDbDataReader reader = cmdPlayerGameErrors.ExecuteReader();
            while (reader.Read())
            {
                // GetInt32 reads the first column as a 32-bit integer, matching the single GameID
                // column that is selected.
                GameIDs.Add(reader.GetInt32(0));
            }
            // The list is fully built before the reader is closed, so the caller gets no live
            // reader.
            reader.Close();
            return GameIDs;
        }

        /// <summary>
        /// Records when a download for the player started by writing that time into the player's
        /// LastDownload column.
        /// </summary>
        public void UpdatePlayerToDownloading(int PlayerID, DateTime DownloadStarted)
        {
            cmdPlayerDownloading.Parameters[0].Value = DownloadStarted;
            cmdPlayerDownloading.Parameters[1].Value = PlayerID;
            cmdPlayerDownloading.ExecuteNonQuery();
        }

        /// <summary>
        /// Reads the player's LastDownload. A null column yields DateTime.FromFileTime(0), the
        /// earliest file-time value, so any real download time compares as later than it.
        /// </summary>
        public DateTime PlayerLastDownload(int PlayerID)
        {
            cmdPlayerLastDownload.Parameters[0].Value = PlayerID;
            object LastDownload = cmdPlayerLastDownload.ExecuteScalar();

            // ExecuteScalar returns DBNull.Value, not null, when the row exists but the column is
            // empty, so this comparison is what detects a player who never had a download
            // recorded.
            if (LastDownload == DBNull.Value)
            {
                return DateTime.FromFileTime(0);
            }
            else
            {
                return (DateTime)LastDownload;
            }
        }
        #endregion

        #region PlayerGames

        /// <summary>
        /// Builds the commands for one player's result row in one game, which is keyed by GameID
        /// and PlayerID.
        /// </summary>
        private void CreatePlayerGameQueries()
        {
            // Color is declared as a VarChar of size 6. In the SQL, the key columns are
            // placeholders at the end, so nGameID and nPlayerID are the last two parameters.
            cmdPlayerGameUpdate = new OleDbCommand("UPDATE PlayerGames SET Color = [szColor], Win=[nWin], Rank = [nRank], Score = [nScore], Kills = [nKills], Assists = [nAssists], Deaths = [nDeaths], KillDeathSpread = [nKillDeathSpread], Suicides = [nSuicides], Betrayals = [nBetrayals], Weapons = [nWeapons], Melee=[nMelee], Grenades = [nGrenades], Vehicle = [nVehicle], Other = [nOther], Headshots = [nHeadshots]  WHERE GameID=[nGameID] and PlayerID= [nPlayerID];", Connection);
            cmdPlayerGameUpdate.Parameters.Add(new OleDbParameter("szColor", OleDbType.VarChar, 6));
            cmdPlayerGameUpdate.Parameters.Add(new OleDbParameter("nWin", OleDbType.Integer));
            cmdPlayerGameUpdate.Parameters.Add(new OleDbParameter("nRank", OleDbType.Integer));
            cmdPlayerGameUpdate.Parameters.Add(new OleDbParameter("nScore", OleDbType.Integer));
            cmdPlayerGameUpdate.Parameters.Add(new OleDbParameter("nKills", OleDbType.Integer));
            cmdPlayerGameUpdate.Parameters.Add(new OleDbParameter("nAssists", OleDbType.Integer));
            cmdPlayerGameUpdate.Parameters.Add(new OleDbParameter("nDeaths", OleDbType.Integer));
            cmdPlayerGameUpdate.Parameters.Add(new OleDbParameter("nKillDeathSpread", OleDbType.Integer));
            cmdPlayerGameUpdate.Parameters.Add(new OleDbParameter("nSuicides", OleDbType.Integer));
            cmdPlayerGameUpdate.Parameters.Add(new OleDbParameter("nBetrayals", OleDbType.Integer));
            cmdPlayerGameUpdate.Parameters.Add(new OleDbParameter("nWeapons", OleDbType.Integer));
            cmdPlayerGameUpdate.Parameters.Add(new OleDbParameter("nMelee", OleDbType.Integer));
            cmdPlayerGameUpdate.Parameters.Add(new OleDbParameter("nGrenades", OleDbType.Integer));
            cmdPlayerGameUpdate.Parameters.Add(new OleDbParameter("nVehicle", OleDbType.Integer));
            cmdPlayerGameUpdate.Parameters.Add(new OleDbParameter("nOther", OleDbType.Integer));
            cmdPlayerGameUpdate.Parameters.Add(new OleDbParameter("nHeadshots", OleDbType.Integer));
            cmdPlayerGameUpdate.Parameters.Add(new OleDbParameter("nGameID", OleDbType.Integer));
            cmdPlayerGameUpdate.Parameters.Add(new OleDbParameter("nPlayerID", OleDbType.Integer));
            cmdPlayerGameUpdate.Prepare();

            // The column list and the SELECT list have the same order, and the parameters follow
            // it, starting with the two key columns.
            cmdPlayerGameAdd = new OleDbCommand("Insert Into PlayerGames (GameID, PlayerID, Color, Win, Rank, Score, Kills, Assists, Deaths, KillDeathSpread, Suicides, Betrayals, Weapons, Melee, Grenades, Vehicle, Other, Headshots) Select [nGameID], [nPlayerID],[szColor],[nWin], [nRank], [nScore], [nKills], [nAssists], [nDeaths], [nKillDeathSpread], [nSuicides], [nBetrayals], [nWeapons], [nMelee], [nGrenades], [nVehicle], [nOther], [nHeadshots];", Connection);
            cmdPlayerGameAdd.Parameters.Add(new OleDbParameter("nGameID", OleDbType.Integer));
            cmdPlayerGameAdd.Parameters.Add(new OleDbParameter("nPlayerID", OleDbType.Integer));
            cmdPlayerGameAdd.Parameters.Add(new OleDbParameter("szColor", OleDbType.VarChar, 6));
            cmdPlayerGameAdd.Parameters.Add(new OleDbParameter("nWin", OleDbType.Integer));
            cmdPlayerGameAdd.Parameters.Add(new OleDbParameter("nRank", OleDbType.Integer));
            cmdPlayerGameAdd.Parameters.Add(new OleDbParameter("nScore", OleDbType.Integer));
            cmdPlayerGameAdd.Parameters.Add(new OleDbParameter("nKills", OleDbType.Integer));
            cmdPlayerGameAdd.Parameters.Add(new OleDbParameter("nAssists", OleDbType.Integer));
            cmdPlayerGameAdd.Parameters.Add(new OleDbParameter("nDeaths", OleDbType.Integer));
            cmdPlayerGameAdd.Parameters.Add(new OleDbParameter("nKillDeathSpread", OleDbType.Integer));
            cmdPlayerGameAdd.Parameters.Add(new OleDbParameter("nSuicides", OleDbType.Integer));
            cmdPlayerGameAdd.Parameters.Add(new OleDbParameter("nBetrayals", OleDbType.Integer));
            cmdPlayerGameAdd.Parameters.Add(new OleDbParameter("nWeapons", OleDbType.Integer));
            cmdPlayerGameAdd.Parameters.Add(new OleDbParameter("nMelee", OleDbType.Integer));
            cmdPlayerGameAdd.Parameters.Add(new OleDbParameter("nGrenades", OleDbType.Integer));
            cmdPlayerGameAdd.Parameters.Add(new OleDbParameter("nVehicle", OleDbType.Integer));
            cmdPlayerGameAdd.Parameters.Add(new OleDbParameter("nOther", OleDbType.Integer));
            cmdPlayerGameAdd.Parameters.Add(new OleDbParameter("nHeadshots", OleDbType.Integer));
            cmdPlayerGameAdd.Prepare();

            // Selects the PlayerID of the matching row only to test for the row's presence.
            cmdPlayerGameExists = new OleDbCommand("Select PlayerID from PlayerGames where GameID = [nGameID] and PlayerID = [nPlayerID];", Connection);
            cmdPlayerGameExists.Parameters.Add(new OleDbParameter("nGameID", OleDbType.Integer));
            cmdPlayerGameExists.Parameters.Add(new OleDbParameter("nPlayerID", OleDbType.Integer));
            cmdPlayerGameExists.Prepare();

            // Writes the two computed values onto an existing player-game row; if no row matches,
            // nothing is written.
            cmdPlayerGameContributionUpdate = new OleDbCommand("Update PlayerGames Set Contribution = [fContribution], Skill = [fSkill]  where GameID = [nGameID] and PlayerID = [nPlayerID];", Connection);
            cmdPlayerGameContributionUpdate.Parameters.Add(new OleDbParameter("fContribution", OleDbType.Double));
            cmdPlayerGameContributionUpdate.Parameters.Add(new OleDbParameter("fSkill", OleDbType.Double));
            cmdPlayerGameContributionUpdate.Parameters.Add(new OleDbParameter("nGameID", OleDbType.Integer));
            cmdPlayerGameContributionUpdate.Parameters.Add(new OleDbParameter("nPlayerID", OleDbType.Integer));
            cmdPlayerGameContributionUpdate.Prepare();
        }

        /// <summary>
        /// The float arguments are assigned to parameters typed OleDbType.Double. The parameter
        /// order is Contribution, Skill, GameID, PlayerID, which differs from the method's argument
        /// order.
        /// </summary>
        public void PlayerGameContributionUpdate(int PlayerID, int GameID, float Contribution, float Skill)
        {
            cmdPlayerGameContributionUpdate.Parameters[0].Value = Contribution;
            cmdPlayerGameContributionUpdate.Parameters[1].Value = Skill;
            cmdPlayerGameContributionUpdate.Parameters[2].Value = GameID;
            cmdPlayerGameContributionUpdate.Parameters[3].Value = PlayerID;
            cmdPlayerGameContributionUpdate.ExecuteNonQuery();
        }

        /// <summary>
        /// True when a row for this game and player exists. Callers can use it to choose between
        /// PlayerGameAdd and PlayerGameUpdate.
        /// </summary>
        public bool PlayerGameExists(int GameID, int PlayerID)
        {
            cmdPlayerGameExists.Parameters[0].Value = GameID;
            cmdPlayerGameExists.Parameters[1].Value = PlayerID;

            return (cmdPlayerGameExists.ExecuteScalar() != null);
        }

        /// <summary>
        /// Inserts a player's result row. The numeric stats arrive as text and pass through
        /// IntParse, so any that do not parse as integers are stored as null instead of failing the
        /// insert.
        /// </summary>
        public void PlayerGameAdd(int GameID, int Win, int PlayerID, string Color, string Rank, string Score, string Kills, string Assists, string Deaths, string KillDeathSpread, string Suicides, string Betrayals, string Weapons, string Melee, string Grenades, string Vehicle, string Other, string Headshots)
        {
            cmdPlayerGameAdd.Parameters[0].Value = GameID;
            cmdPlayerGameAdd.Parameters[1].Value = PlayerID;
            cmdPlayerGameAdd.Parameters[2].Value = Color;
            cmdPlayerGameAdd.Parameters[3].Value = Win;
            // For example, Rank "3" is stored as 3, while "n/a" is stored as null.
            cmdPlayerGameAdd.Parameters[4].Value = IntParse(Rank);
            cmdPlayerGameAdd.Parameters[5].Value = IntParse(Score);
            cmdPlayerGameAdd.Parameters[6].Value = IntParse(Kills);
            cmdPlayerGameAdd.Parameters[7].Value = IntParse(Assists);
            cmdPlayerGameAdd.Parameters[8].Value = IntParse(Deaths);
            cmdPlayerGameAdd.Parameters[9].Value = IntParse(KillDeathSpread);
            cmdPlayerGameAdd.Parameters[10].Value = IntParse(Suicides);
            cmdPlayerGameAdd.Parameters[11].Value = IntParse(Betrayals);
            cmdPlayerGameAdd.Parameters[12].Value = IntParse(Weapons);
            cmdPlayerGameAdd.Parameters[13].Value = IntParse(Melee);
            cmdPlayerGameAdd.Parameters[14].Value = IntParse(Grenades);
            cmdPlayerGameAdd.Parameters[15].Value = IntParse(Vehicle);
            cmdPlayerGameAdd.Parameters[16].Value = IntParse(Other);
            cmdPlayerGameAdd.Parameters[17].Value = IntParse(Headshots);
            cmdPlayerGameAdd.ExecuteNonQuery();
        }

        /// <summary>
        /// Same inputs as PlayerGameAdd, but it overwrites the existing row. The values are
        /// assigned in the order of the SET clause, with GameID and PlayerID in the last two slots
        /// for the WHERE clause.
        /// </summary>
        public void PlayerGameUpdate(int GameID, int Win, int PlayerID, string Color, string Rank, string Score, string Kills, string Assists, string Deaths, string KillDeathSpread, string Suicides, string Betrayals, string Weapons, string Melee, string Grenades, string Vehicle, string Other, string Headshots)
        {
            cmdPlayerGameUpdate.Parameters[0].Value = Color;
            cmdPlayerGameUpdate.Parameters[1].Value = Win;
            cmdPlayerGameUpdate.Parameters[2].Value = IntParse(Rank);
            cmdPlayerGameUpdate.Parameters[3].Value = IntParse(Score);
            cmdPlayerGameUpdate.Parameters[4].Value = IntParse(Kills);
            cmdPlayerGameUpdate.Parameters[5].Value = IntParse(Assists);
            cmdPlayerGameUpdate.Parameters[6].Value = IntParse(Deaths);
            cmdPlayerGameUpdate.Parameters[7].Value = IntParse(KillDeathSpread);
            cmdPlayerGameUpdate.Parameters[8].Value = IntParse(Suicides);
            cmdPlayerGameUpdate.Parameters[9].Value = IntParse(Betrayals);
            cmdPlayerGameUpdate.Parameters[10].Value = IntParse(Weapons);
            cmdPlayerGameUpdate.Parameters[11].Value = IntParse(Melee);
            cmdPlayerGameUpdate.Parameters[12].Value = IntParse(Grenades);
            cmdPlayerGameUpdate.Parameters[13].Value = IntParse(Vehicle);
            cmdPlayerGameUpdate.Parameters[14].Value = IntParse(Other);
            cmdPlayerGameUpdate.Parameters[15].Value = IntParse(Headshots);
            cmdPlayerGameUpdate.Parameters[16].Value = GameID;
            cmdPlayerGameUpdate.Parameters[17].Value = PlayerID;
            cmdPlayerGameUpdate.ExecuteNonQuery();
        }
        #endregion PlayerGames

        #region PlayerMedals
        /// <summary>
        /// Builds the commands for the GameMedals table, keyed by game, player and medal.
        /// </summary>
        private void CreatePlayerMedalQueries()
        {
            cmdPlayerMedalExists = new OleDbCommand("Select MedalCount from GameMedals where GameID = [nGameID] and PlayerID = [nPlayerID] and MedalID = [nMedalID]", Connection);
            cmdPlayerMedalExists.Parameters.Add(new OleDbParameter("nGameID", OleDbType.Integer));
            cmdPlayerMedalExists.Parameters.Add(new OleDbParameter("nPlayerID", OleDbType.Integer));
            cmdPlayerMedalExists.Parameters.Add(new OleDbParameter("nMedalID", OleDbType.Integer));
            cmdPlayerMedalExists.Prepare();

            // The statement is spread over two lines by a verbatim string; it still inserts one
            // row of four values.
            cmdPlayerMedalAdd = new OleDbCommand(@"Insert into GameMedals (GameID, PlayerID, MedalID, MedalCount) 
                                                        Select [nGameID], [nPlayerID] ,[nMedalID], [nMedalCount]", Connection);
            cmdPlayerMedalAdd.Parameters.Add(new OleDbParameter("nGameID", OleDbType.Integer));
            cmdPlayerMedalAdd.Parameters.Add(new OleDbParameter("nPlayerID", OleDbType.Integer));
            cmdPlayerMedalAdd.Parameters.Add(new OleDbParameter("nMedalID", OleDbType.Integer));
            cmdPlayerMedalAdd.Parameters.Add(new OleDbParameter("nMedalCount", OleDbType.Integer));
            cmdPlayerMedalAdd.Prepare();

            cmdPlayerMedalUpdate = new OleDbCommand("Update GameMedals set MedalCount = [nMedalCount] where GameID = [nGameID] and PlayerID = [nPlayerID] and MedalID = [nMedalID]", Connection);
            cmdPlayerMedalUpdate.Parameters.Add(new OleDbParameter("nMedalCount", OleDbType.Integer));
            cmdPlayerMedalUpdate.Parameters.Add(new OleDbParameter("nGameID", OleDbType.Integer));
            cmdPlayerMedalUpdate.Parameters.Add(new OleDbParameter("nPlayerID", OleDbType.Integer));
            cmdPlayerMedalUpdate.Parameters.Add(new OleDbParameter("nMedalID", OleDbType.Integer));
            cmdPlayerMedalUpdate.Prepare();
        }

        /// <summary>
        /// Update false inserts a new row, but only when MedalCount is non-zero, so medals never
        /// earned leave no row. Update true always runs the UPDATE, even with a count of 0, and
        /// changes nothing if the row is missing.
        /// </summary>
        public void PlayerMedalAddOrUpdate(int GameID, int PlayerID, int MedalID, int MedalCount, bool Update)
        {
            if (!Update)
            {
                // For example, a count of 0 with Update false returns without touching the
                // database.
                if (MedalCount != 0)
                {
                    cmdPlayerMedalAdd.Parameters[0].Value = GameID;
                    cmdPlayerMedalAdd.Parameters[1].Value = PlayerID;
                    cmdPlayerMedalAdd.Parameters[2].Value = MedalID;
                    cmdPlayerMedalAdd.Parameters[3].Value = MedalCount;
                    cmdPlayerMedalAdd.ExecuteNonQuery();
                }

            }
            else
            {
                // Parameter order follows the SQL: the new count first, then the three key
                // columns.
                cmdPlayerMedalUpdate.Parameters[0].Value = MedalCount;
                cmdPlayerMedalUpdate.Parameters[1].Value = GameID;
                cmdPlayerMedalUpdate.Parameters[2].Value = PlayerID;
                cmdPlayerMedalUpdate.Parameters[3].Value = MedalID;

                cmdPlayerMedalUpdate.ExecuteNonQuery();
            }
        }

        #endregion

        #region PlayerWeapons

        /// <summary>
        /// Builds the commands for the GameKills table, keyed by game, player and weapon, plus a
        /// boolean WasDestruction column.
        /// </summary>
        private void CreatePlayerWeaponQueries()
        {
            cmdPlayerWeaponExists = new OleDbCommand("Select KillCount from GameKills where GameID = [nGameID] and PlayerID = [nPlayerID] and WeaponID = [nWeaponID]", Connection);
            cmdPlayerWeaponExists.Parameters.Add(new OleDbParameter("nGameID", OleDbType.Integer));
            cmdPlayerWeaponExists.Parameters.Add(new OleDbParameter("nPlayerID", OleDbType.Integer));
            cmdPlayerWeaponExists.Parameters.Add(new OleDbParameter("nWeaponID", OleDbType.Integer));
            cmdPlayerWeaponExists.Prepare();

            cmdPlayerWeaponAdd = new OleDbCommand(@"Insert into GameKills (GameID, PlayerID, WeaponID, KillCount, WasDestruction) 
                                                        Select [nGameID], [nPlayerID] ,[nWeaponID], [nWeaponCount], [bWasDestruction]", Connection);
            cmdPlayerWeaponAdd.Parameters.Add(new OleDbParameter("nGameID", OleDbType.Integer));
            cmdPlayerWeaponAdd.Parameters.Add(new OleDbParameter("nPlayerID", OleDbType.Integer));
            cmdPlayerWeaponAdd.Parameters.Add(new OleDbParameter("nWeaponID", OleDbType.Integer));
            cmdPlayerWeaponAdd.Parameters.Add(new OleDbParameter("nWeaponCount", OleDbType.Integer));
            cmdPlayerWeaponAdd.Parameters.Add(new OleDbParameter("bWasDestruction", OleDbType.Boolean));
            cmdPlayerWeaponAdd.Prepare();

            cmdPlayerWeaponUpdate = new OleDbCommand("Update GameKills set KillCount = [nWeaponCount], WasDestruction = [bWasDestruction] where GameID = [nGameID] and PlayerID = [nPlayerID] and WeaponID = [nWeaponID]", Connection);
            cmdPlayerWeaponUpdate.Parameters.Add(new OleDbParameter("nWeaponCount", OleDbType.Integer));
            cmdPlayerWeaponUpdate.Parameters.Add(new OleDbParameter("bWasDestruction", OleDbType.Boolean));
            cmdPlayerWeaponUpdate.Parameters.Add(new OleDbParameter("nGameID", OleDbType.Integer));
            cmdPlayerWeaponUpdate.Parameters.Add(new OleDbParameter("nPlayerID", OleDbType.Integer));
            cmdPlayerWeaponUpdate.Parameters.Add(new OleDbParameter("nWeaponID", OleDbType.Integer));
            cmdPlayerWeaponUpdate.Prepare();
        }

        /// <summary>
        /// Follows the same insert-or-update rule as PlayerMedalAddOrUpdate: it inserts only
        /// non-zero counts, and updates unconditionally when Update is true.
        /// </summary>
        public void PlayerWeaponAddOrUpdate(int GameID, int PlayerID, int WeaponID, int WeaponCount, bool WasCarnage, bool Update)
        {
            if (!Update)
            {
                if (WeaponCount != 0)
                {
                    cmdPlayerWeaponAdd.Parameters[0].Value = GameID;
                    cmdPlayerWeaponAdd.Parameters[1].Value = PlayerID;
                    cmdPlayerWeaponAdd.Parameters[2].Value = WeaponID;
                    cmdPlayerWeaponAdd.Parameters[3].Value = WeaponCount;
                    // The WasCarnage argument is what fills the WasDestruction column.
                    cmdPlayerWeaponAdd.Parameters[4].Value = WasCarnage;
                    cmdPlayerWeaponAdd.ExecuteNonQuery();
                }

            }
            else
            {
                cmdPlayerWeaponUpdate.Parameters[0].Value = WeaponCount;
                cmdPlayerWeaponUpdate.Parameters[1].Value = WasCarnage;
                cmdPlayerWeaponUpdate.Parameters[2].Value = GameID;
                cmdPlayerWeaponUpdate.Parameters[3].Value = PlayerID;
                cmdPlayerWeaponUpdate.Parameters[4].Value = WeaponID;

                cmdPlayerWeaponUpdate.ExecuteNonQuery();
            }
        }

        #endregion

        #region PlayerVsPlayer

        /// <summary>
        /// Builds the commands for the GamePvP table: kills by one player against one opponent in a
        /// game.
        /// </summary>
        private void CreatePlayervsPlayerQueries()
        {
            cmdPlayervsPlayerExists = new OleDbCommand("Select Kills from GamePvP where GameID = [nGameID] and PlayerID = [nPlayerID] and OpponentID = [nOpponentID]", Connection);
            cmdPlayervsPlayerExists.Parameters.Add(new OleDbParameter("nGameID", OleDbType.Integer));
            cmdPlayervsPlayerExists.Parameters.Add(new OleDbParameter("nPlayerID", OleDbType.Integer));
            cmdPlayervsPlayerExists.Parameters.Add(new OleDbParameter("nOpponentID", OleDbType.Integer));
            cmdPlayervsPlayerExists.Prepare();

            cmdPlayervsPlayerAdd = new OleDbCommand(@"Insert into GamePvP (GameID, PlayerID, OpponentID, Kills) 
                                                        Select [nGameID], [nPlayerID] ,[nOpponentID], [nKills]", Connection);
            cmdPlayervsPlayerAdd.Parameters.Add(new OleDbParameter("nGameID", OleDbType.Integer));
            cmdPlayervsPlayerAdd.Parameters.Add(new OleDbParameter("nPlayerID", OleDbType.Integer));
            cmdPlayervsPlayerAdd.Parameters.Add(new OleDbParameter("nOpponentID", OleDbType.Integer));
            cmdPlayervsPlayerAdd.Parameters.Add(new OleDbParameter("nKills", OleDbType.Integer));
            cmdPlayervsPlayerAdd.Prepare();

            cmdPlayervsPlayerUpdate = new OleDbCommand("Update GamePvP set Kills = [nKills] where GameID = [nGameID] and PlayerID = [nPlayerID] and OpponentID = [nOpponentID]", Connection);
            cmdPlayervsPlayerUpdate.Parameters.Add(new OleDbParameter("nKills", OleDbType.Integer));
            cmdPlayervsPlayerUpdate.Parameters.Add(new OleDbParameter("nGameID", OleDbType.Integer));
            cmdPlayervsPlayerUpdate.Parameters.Add(new OleDbParameter("nPlayerID", OleDbType.Integer));
            cmdPlayervsPlayerUpdate.Parameters.Add(new OleDbParameter("nOpponentID", OleDbType.Integer));
            cmdPlayervsPlayerUpdate.Prepare();
        }

        /// <summary>
        /// Inserts only non-zero kill counts when Update is false. An insert that fails on a
        /// duplicate key is reported as a console warning and skipped instead of aborting the
        /// download.
        /// </summary>
        public void PlayervsPlayerAddOrUpdate(int GameID, int PlayerID, int OpponentID, int Kills, bool Update)
        {
            if (!Update)
            {
                if (Kills != 0)
                {
                    try
                    {
                        cmdPlayervsPlayerAdd.Parameters[0].Value = GameID;
                        cmdPlayervsPlayerAdd.Parameters[1].Value = PlayerID;
                        cmdPlayervsPlayerAdd.Parameters[2].Value = OpponentID;
                        cmdPlayervsPlayerAdd.Parameters[3].Value = Kills;
                        cmdPlayervsPlayerAdd.ExecuteNonQuery();
                    }
                    catch (OleDbException e)
                    {
                        // The match is on the text of the exception message. Any other OLE DB
                        // error is rethrown with a bare throw, which keeps its original stack
                        // trace.
                        if (e.Message.Contains("duplicate values"))
                        {
                            Console.WriteLine(string.Format("Warning: Game {0} had a duplicate PvP entry {1}, {2}", GameID, PlayerID, OpponentID));
                        }
                        else
                            throw;   
                    }
                }

            }
            else
            {
                // The update path has no duplicate handling; an UPDATE that matches no row simply
                // changes nothing.
                cmdPlayervsPlayerUpdate.Parameters[0].Value = Kills;
                cmdPlayervsPlayerUpdate.Parameters[1].Value = GameID;
                cmdPlayervsPlayerUpdate.Parameters[2].Value = PlayerID;
                cmdPlayervsPlayerUpdate.Parameters[3].Value = OpponentID;

                cmdPlayervsPlayerUpdate.ExecuteNonQuery();
            }
        }

        #endregion

        #region PlayerResults

        /// <summary>
        /// Builds the commands for the GameFieldStats table, whose values are integers keyed by
        /// game, player and field stat.
        /// </summary>
        private void CreatePlayerFieldStatsQueries()
        {
            cmdPlayerFieldStatsExists = new OleDbCommand("Select FieldStatValue from GameFieldStats where GameID = [nGameID] and PlayerID = [nPlayerID] and FieldStatID = [nFieldStatID]", Connection);
            cmdPlayerFieldStatsExists.Parameters.Add(new OleDbParameter("nGameID", OleDbType.Integer));
            cmdPlayerFieldStatsExists.Parameters.Add(new OleDbParameter("nPlayerID", OleDbType.Integer));
            cmdPlayerFieldStatsExists.Parameters.Add(new OleDbParameter("nFieldStatID", OleDbType.Integer));
            cmdPlayerFieldStatsExists.Prepare();

            cmdPlayerFieldStatsAdd = new OleDbCommand(@"Insert into GameFieldStats (GameID, PlayerID, FieldStatID, FieldStatValue) 
                                                        Select [nGameID], [nPlayerID] ,[nFieldStatID], [nFieldStatValue]", Connection);
            cmdPlayerFieldStatsAdd.Parameters.Add(new OleDbParameter("nGameID", OleDbType.Integer));
            cmdPlayerFieldStatsAdd.Parameters.Add(new OleDbParameter("nPlayerID", OleDbType.Integer));
            cmdPlayerFieldStatsAdd.Parameters.Add(new OleDbParameter("nFieldStatID", OleDbType.Integer));
            cmdPlayerFieldStatsAdd.Parameters.Add(new OleDbParameter("nFieldStatValue", OleDbType.Integer));
            cmdPlayerFieldStatsAdd.Prepare();

            cmdPlayerFieldStatsUpdate = new OleDbCommand("Update GameFieldStats set FieldStatValue = [nFieldStatValue] where GameID = [nGameID] and PlayerID = [nPlayerID] and FieldStatID = [nFieldStatID]", Connection);
            cmdPlayerFieldStatsUpdate.Parameters.Add(new OleDbParameter("nFieldStatValue", OleDbType.Integer));
            cmdPlayerFieldStatsUpdate.Parameters.Add(new OleDbParameter("nGameID", OleDbType.Integer));
            cmdPlayerFieldStatsUpdate.Parameters.Add(new OleDbParameter("nPlayerID", OleDbType.Integer));
            cmdPlayerFieldStatsUpdate.Parameters.Add(new OleDbParameter("nFieldStatID", OleDbType.Integer));
            cmdPlayerFieldStatsUpdate.Prepare();
        }

        /// <summary>
        /// Converts the text value to an integer before storing it; time values are converted to
        /// whole seconds.
        /// </summary>
        public void PlayerFieldStatsAddOrUpdate(int GameID, int PlayerID, int FieldStatID, string FieldStatValue, bool Update)
        {
            // A value with a colon is read as a TimeSpan. For example, "0:01:30" becomes 90
            // seconds, while "1:30" is read as hours and minutes and becomes 5400.
            if (FieldStatValue.Contains(":"))
            {
                FieldStatValue = TimeSpan.Parse(FieldStatValue).TotalSeconds.ToString();
            }
            
            if (!Update)
            {
                // On the insert path, int.Parse throws on text that is not an integer, and a value
                // of 0 is not inserted.
                if (int.Parse(FieldStatValue) != 0)
                {
                    cmdPlayerFieldStatsAdd.Parameters[0].Value = GameID;
                    cmdPlayerFieldStatsAdd.Parameters[1].Value = PlayerID;
                    cmdPlayerFieldStatsAdd.Parameters[2].Value = FieldStatID;
                    cmdPlayerFieldStatsAdd.Parameters[3].Value = int.Parse(FieldStatValue);
                    cmdPlayerFieldStatsAdd.ExecuteNonQuery();
                }

            }
            else
            {
                // On the update path, IntParse turns text that is not an integer into a stored
                // null instead of throwing.
                cmdPlayerFieldStatsUpdate.Parameters[0].Value = IntParse(FieldStatValue);
                cmdPlayerFieldStatsUpdate.Parameters[1].Value = GameID;
                cmdPlayerFieldStatsUpdate.Parameters[2].Value = PlayerID;
                cmdPlayerFieldStatsUpdate.Parameters[3].Value = FieldStatID;

                cmdPlayerFieldStatsUpdate.ExecuteNonQuery();
            }
        }

        #endregion

        /// <summary>
        /// Returns either a boxed int or DBNull.Value. The object return type is what lets the
        /// result go straight into an OleDbParameter.Value.
        /// </summary>
        private object IntParse(string Value)
        {
            int result = 0;
            // TryParse also returns false for null input, so a null string ends up as DBNull
            // rather than an exception.
            if (int.TryParse(Value, out result))
            {
                return result;
            }
            else
            {
                return DBNull.Value;
            }
        }
    }
}
