/*
 * Extracts named fields from downloaded HTML with a fixed set of regular expressions chosen by
 * Pattern. GetRegex maps each Pattern to its expression and compiles it once per instance.
 * ParseMany returns one named group from every match, and ParseSingle returns it from the first
 * match. Both keep the last pattern, page text and match collection, so several groups asked of
 * the same pattern and page in a row cost one regex run. Switching the pattern or the page
 * replaces that single cached result.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace Halo3StastisticsDownloader
{
    class RegexHelper
    {
        /// <summary>
        /// Holds one compiled Regex per Pattern, filled lazily by GetRegex.
        /// </summary>
        Dictionary<Pattern, Regex> RegexCache = new Dictionary<Pattern, Regex>(5);

        /// <summary>
        /// Single-entry memo of the last Matches call, shared by ParseMany and ParseSingle.
        /// </summary>
        Pattern previousPattern;
        string previousHTML;
        MatchCollection previousMC;
        int[] previousGroupNumbers;

        /// <summary>
        /// The pattern text is chosen on every call, but a Regex object is built only the first
        /// time a Pattern is seen. Unknown Pattern values throw ArgumentException before anything
        /// is cached.
        /// </summary>
        Regex GetRegex(Pattern n, DateTime DateOfFile)
        {
            string Reg = "";
            switch (n)
            {
                case Pattern.GameHeaderHTML:
                    // (?is:...) turns on case-insensitive and single-line mode, so . also matches
                    // newlines and a match may span many lines of HTML. The lazy .+? stops each
                    // match at the nearest following marker.
                    Reg = "(?is:class=\"summary\"(?<GameHeader>.+?</ul>))"; break;
                case Pattern.GameSummary:
                    Reg = @"(?is:.+?>(?<GameType>.+?) on (?<Map>.+?)<.+?Playlist - (?<Playlist>.+?)</li>.+?>(?<DateTime>.+?(AM|PM)).+?Length:(?<Length>.+?)<)"; break;
                case Pattern.PlayerRankHTML:
                    Reg = "(?is:_pnlOverview\"(?<PlayerRankHTML>.+?)top_medals_cont)"; break;

                case Pattern.PlayerRanks:
                    // Rank accepts '-', 'DNF' or digits, and \w*? then skips letters after the
                    // number, so "1st" yields Rank "1".
                    Reg = "(?is:PlayerDetails.+?background-color:#(?<Color>[0-9a-f]{6}).+?hlGamertag.+?>(?<Gamertag>.*?)<.+?colB.+?>(?<Rank>-|DNF|\\d*)\\w*?<.+?colLast.+?>(?<Score>.+?)<)"; break;
                case Pattern.TeamRanks:
                    Reg = "(?is:background-color:#(?<Color>[0-9a-f]{6});\" height.+?name.>(?<Team>.+?Team)<.+?colB.+?>(?<Rank>-|DNF|\\d*)\\w*?<.+?colLast.+?>(?<Score>.+?)<)"; break;

                case Pattern.UserGamesHTML:
                    Reg = @"(?is:Displaying page (?<CurrentPage>\d*) of (?<PageCount>\d*)(?<GameList>.+?)summary_container)"; break;
                case Pattern.UserGames:
                    Reg = @"(?is:<tr.+?gameid=(?<GameID>\d*).+?<td>(?<GameDate>.+?)</td.+?(?<Reliable>unreliable|preview).+?</tr>)"; break;

                case Pattern.PlayerKillsHTML:
                    Reg = "(?is:pnlKills\" style(?<PlayerKillsHTML>.+?)pnlBreakdown)"; break;
                case Pattern.PlayerKills:
                    Reg = "(?is:bnetpgd_kills_.+?hlGamertag.+?>(?<Player>.*?)<.+?span class=\"num\">(?<Level>\\d*?)<.+?>(?<Kills>\\d+?)<.+?>(?<Assists>\\d+?)<.+?>(?<Deaths>\\d+?)<.+?>(?<Spread>[+\\-]*\\d+?)<.+?>(?<Suicides>\\d+?)<.+?>(?<Betrayals>\\d+?)<.+?colLast\">(?<Score>.*?)</td)"; break;

                case Pattern.PlayerBreakdownHTML:
                    Reg = "(?is:pnlBreakdown\" style(?<PlayerBreakdownHTML>.+?)pnlFieldStats)"; break;
                case Pattern.PlayerBreakdown:
                    Reg = "(?is:bnetpgd_breakdown_.+?hlGamertag.+?>(?<Player>.*?)<.+?span class=\"num\">(?<Level>\\d*?)<.+?>(?<Weapons>\\d+?)<.+?>(?<Melee>\\d+?)<.+?>(?<Grenades>\\d+?)<.+?>(?<Vehicle>\\d+?)<.+?>(?<Other>\\d+?)</td.+?(?<WeaponsHTML>.+?/tr))"; break;

                case Pattern.PlayerFieldStatsHTML:
                    Reg = "(?is:pnlfieldstats\" style(?<FieldStats>.+?)_pnlGameViewer)"; break;
                case Pattern.PlayerFieldStats:
                    Reg = "(?is:bnetpgd_fieldstats_.+?hlGamertag.+?>(?<Player>.*?)<.+?span class=\"num\">(?<Level>\\d*?)<.+?col\">(?<Headshots>\\d+?)<.+?col\">(?<Score1>.+?)<.+?col\">(?<Score2>.+?)<.+?col\">(?<Medals>\\d+?)</td(?<KillHTML>.+?)</td)"; break;

                case Pattern.GameMedalsHTML:
                    Reg = "(?is:top_medals_cont(?<MedalsHTML>.+?)bnetpgd_pnlFiles)"; break;
                case Pattern.GameMedals:
                    Reg = "(?is:medals/thumbs/(?<MedalsID>.+?).gif.+?title.+?>(?<Title>.+?)<.+?description.+?>(?<Description>.+?)<)"; break;

                case Pattern.PlayerMedalsHTML:
                    Reg = "(?is:rptPopOver_container(?<PlayerMedalsHTML>.+?)class=\"footer\")"; break;
                case Pattern.PlayerMedals:
                    Reg = "(?is:largest\">.+?>(?<Player>.+?)<(?<PlayerMedalHTML>.+?)Tool of Destruction)"; break;
                case Pattern.PlayerMedal:
                    Reg = "(?is:medals/(?<Medal>.+?).gif.+?count.+?(?<MedalCount>\\d*)<)"; break;

                case Pattern.PlayerWeaponUsage:
                    // Only (?i:) is used here, without s, so . stops at line ends and each weapon
                    // entry must lie on one line of the HTML.
                    Reg = "(?i:/weapons/.+?alt=\"(?<Desc>.+?)\".+?wl_name.+?>(?<Name>.+?)<.+?wl_kill.+?>(?<Count>\\d+))"; break;
                case Pattern.PlayerWeaponCarnage:
                    Reg = "(?is:wep_kills.+?alt=\"(?<Weapon>.+?)\")"; break;
                case Pattern.PlayerKillBreakdown:
                    Reg = "(?is:vs_row_player.+?>(?<PlayerKilled>.+?):<.+?>x (?<Count>\\d+?)\\s)"; break;
                case Pattern.FieldStatHeaders:
                    // Also without s, so each heading name must lie on the same line as its
                    // table_heading marker.
                    Reg = "(?i:table_heading.+?>(?<Name>.+?)<)"; break;
                
                default:
                    throw new ArgumentException("Regular Expression not found");
            }
            if (!RegexCache.ContainsKey(n))
                RegexCache.Add(n, new Regex(Reg));

            return RegexCache[n];
        }

        /// <summary>
        /// Returns one slot per match, in match order, each holding the strGroup value with
        /// &amp;nbsp; turned into spaces and trimmed. With no matches the array is empty; if the
        /// pattern has no group of that name, the slots stay null.
        /// </summary>
        public string[] ParseMany(Pattern pattern, string strHTML, string strGroup, DateTime DateOfFile)
        {
            string[] ParseResults = null;
            MatchCollection mc;
            int[] GroupNumbers;

            Regex re = GetRegex(pattern, DateOfFile);
            try
            {
                // Reuse needs the same pattern and an equal page string, so repeated calls that
                // pull different groups from one page skip re-matching.
                if (previousPattern == pattern && previousHTML == strHTML)
                {
                    mc = previousMC;
                    GroupNumbers = previousGroupNumbers;
                }
                else
                {
                    mc = re.Matches(strHTML);
                    GroupNumbers = re.GetGroupNumbers();
                    previousPattern = pattern;
                    previousHTML = strHTML;
                    previousMC = mc;
                    previousGroupNumbers = GroupNumbers;
                }
                int intGroupNumber, iResultCount = 0;
                ParseResults = new string[mc.Count];

                foreach (Match m in mc)
                {
                    GroupCollection gc = m.Groups;
                    for (int c = 0; c <= gc.Count - 1; c++)
                    {
                        Group g = gc[c];
                        // Looks up the group's index in the pattern's group-number list, then
                        // turns that position back into a name to compare with strGroup.
                        intGroupNumber = Array.IndexOf(GroupNumbers, c);
                        if (intGroupNumber >= 0 && re.GroupNameFromNumber(intGroupNumber) == strGroup)
                        {
                            // Non-breaking space entities become plain spaces before trimming, so
                            // "&nbsp;5 " yields "5".
                            ParseResults[iResultCount++] = g.Value.Replace("&nbsp;", " ").Trim();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Rethrows with the page length, pattern and group appended to the message,
                // keeping the original as the inner exception.
                throw new Exception(e.Message + string.Format("\n ParseMany({0},{1},{2})", strHTML.Length, pattern.ToString(), strGroup), e);
            }
            return ParseResults;
        }

        /// <summary>
        /// Uses the same matching and memo as ParseMany, but returns the strGroup value of the
        /// first match, or "" when nothing matches, so a missing match and an empty field give the
        /// same result.
        /// </summary>
        public string ParseSingle(Pattern pattern, string strHTML, string strGroup, DateTime DateOfFile)
        {
            Regex re;
            MatchCollection mc;
            int[] GroupNumbers;
            try
            {
                re = GetRegex(pattern, DateOfFile);
                if (previousPattern == pattern && previousHTML == strHTML)
                {
                    mc = previousMC;
                    GroupNumbers = previousGroupNumbers;
                }
                else
                {
                    mc = re.Matches(strHTML);
                    GroupNumbers = re.GetGroupNumbers();
                    previousPattern = pattern;
                    previousHTML = strHTML;
                    previousMC = mc;
                    previousGroupNumbers = GroupNumbers;
                }
                int intGroupNumber;
                foreach (Match m in mc)
                {
                    GroupCollection gc = m.Groups;
                    for (int c = 0; c <= gc.Count - 1; c++)
                    {
                        Group g = gc[c];
                        intGroupNumber = Array.IndexOf(GroupNumbers, c);
                        if (intGroupNumber >= 0 && re.GroupNameFromNumber(intGroupNumber) == strGroup)
                        {
                            return g.Value.Replace("&nbsp;", " ").Trim();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception(e.Message + string.Format("\n ParseSingle({0},{1},{2})", strHTML.Length, pattern, strGroup), e);
            }
            return "";
        }
    }
}
