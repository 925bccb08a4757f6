/*
 * Defines the result codes, text pattern names and data purposes shared by the downloader. None
 * has explicit values, so members number from zero in declaration order.
 */
namespace Halo3StastisticsDownloader
{
	public enum Result { GameParsed, GameNotNeeded, Error, Starting, Canceling, DBError };

	public enum Pattern { GameHeaderHTML, GameSummary, PlayerRankHTML, PlayerRanks, TeamRanks, UserGamesHTML, UserGames,
		PlayerKillsHTML, PlayerKills, PlayerBreakdownHTML, PlayerBreakdown,
		PlayerFieldStatsHTML, PlayerFieldStats, GameMedalsHTML, GameMedals,
		PlayerMedalsHTML, PlayerMedals, PlayerMedal, PlayerWeaponUsage,
		PlayerWeaponCarnage, PlayerKillBreakdown, FieldStatHeaders };

	public enum DataPurpose { None, ListOfGames, UserGame };
}
