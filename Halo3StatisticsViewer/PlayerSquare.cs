/*
 * Tracks one player's download progress as a small bitmap, with one row per page of games and one
 * pixel column per game in the order it arrived on that page. Update is fed a page, page count,
 * game id and downloader Result. Full page data registers a game's slot in Pages and Games,
 * game-level results colour that game's pixel, and player-level results (GameID -1) mark the
 * player finished or errored. Once the player and all its known games are finished, the whole
 * bitmap is filled green, or red on error; new page data afterwards turns it back to gray.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Halo3StatisticsViewer
{
    public class PlayerSquare
    {
        public String Player = "";
        public int XPos, YPos;
        /// <summary>
        /// -1 means no page count is known yet; ClearUser then makes a one-row bitmap.
        /// </summary>
        public int PageCount = -1;
        /// <summary>
        /// Maps a page number to a map of game id to that game's zero-based arrival order on the
        /// page, which becomes its pixel column.
        /// </summary>
        public Dictionary<int, Dictionary<int, int>> Pages = new Dictionary<int, Dictionary<int, int>>();
        public Dictionary<int, GameLocation> Games = new Dictionary<int, GameLocation>();
        public Bitmap User;
        public bool PlayerIsFinished, PlayerError, reallyFinished;
        public float FontSize = -1;
        /// <summary>
        /// Creates the GamePage square
        /// </summary>
        /// <param name="x">X position on form</param>
        /// <param name="y">Y position on form</param>
        public PlayerSquare(String Player, int x, int y)
        {
            this.Player = Player;
            this.XPos = x;
            this.YPos = y;
            User = null;
        }

        public void Update(int Page, int PageCount, int GameID, Halo3StastisticsDownloader.Result Finished)
        {
            // An unknown game with no page data is dropped, since no pixel position can be made
            // for it.
            if (GameID > 0 && !Games.ContainsKey(GameID) && Page == -1 && PageCount == -1)
                return;
            if (PageCount > -1 && Page > -1 && GameID > -1)
            {
                if (!Pages.ContainsKey(Page))
                    Pages.Add(Page, new Dictionary<int, int>());
                if (!Pages[Page].ContainsKey(GameID))
                    Pages[Page].Add(GameID, Pages[Page].Count);
                this.PageCount = PageCount;
                // New page data after the square turned solid resets it to gray, so per-game
                // drawing starts again.
                if (reallyFinished)
                {
                    reallyFinished = false;
                    PlayerIsFinished = false;
                    PlayerError = false;
                    ClearUser(Color.Gray);
                }
            }
            // The row is Page - 1, so page numbers are taken to start at 1.
            if (GameID > -1 && !Games.ContainsKey(GameID))
                Games.Add(GameID, new GameLocation(Page-1, Pages[Page][GameID]));
            if (GameID == -1)
            {
                // A player is finished on GameParsed or Error. A game counts as finished only on
                // GameParsed or GameNotNeeded.
                PlayerIsFinished = Finished == Halo3StastisticsDownloader.Result.GameParsed ||
                    Finished == Halo3StastisticsDownloader.Result.Error;
                PlayerError = Finished == Halo3StastisticsDownloader.Result.Error;
            }
            else
                Games[GameID].Finished = Finished == Halo3StastisticsDownloader.Result.GameParsed ||
                    Finished == Halo3StastisticsDownloader.Result.GameNotNeeded;
            // The "Errored Games" square needs no player-level finish, only every game finished.
            if (PlayerIsFinished || Player == "Errored Games")
            {
                // With no known games the loop finds none unfinished, so the square finishes at
                // once.
                if (!reallyFinished)
                {
                    reallyFinished = true;
                    foreach (GameLocation Game in Games.Values)
                    {
                        if (!Game.Finished)
                        {
                            reallyFinished = false;
                            break;
                        }
                    }
                }
            }

            if (reallyFinished)
            {
                if (PlayerError)
                    ClearUser(Color.Red);
                else
                    ClearUser(Color.Green);
                return;
            }
            if (GameID == -1) return;

            // The bitmap grows when the page count exceeds its height. A 25x2 image with PageCount
            // 3 becomes a gray 25x3 image with the old two rows copied to the top, so existing
            // pixels keep their places.
            if (User == null || User.Width != 25 || User.Height < PageCount)
            {
                if (User == null)
                {
                    ClearUser(Color.Gray);
                }
                else
                {
                    Bitmap nUser = new Bitmap(25, PageCount);
                    Graphics g = Graphics.FromImage(nUser);
                    g.Clear(Color.Gray);
                    g.DrawImage(User, new Point(0, 0));
                    g.Dispose();
                    User.Dispose();
                    User = nUser;
                }
            }

            // Results not listed here leave the pixel as it was.
            switch (Finished)
            {
                case Halo3StastisticsDownloader.Result.Error:
                case Halo3StastisticsDownloader.Result.DBError:
                    User.SetPixel(Games[GameID].Number, Games[GameID].Page, Color.Red);
                    break;
                case Halo3StastisticsDownloader.Result.Starting:
                    User.SetPixel(Games[GameID].Number, Games[GameID].Page, Color.Yellow);
                    break;
                case Halo3StastisticsDownloader.Result.GameParsed:
                case Halo3StastisticsDownloader.Result.GameNotNeeded:
                    User.SetPixel(Games[GameID].Number, Games[GameID].Page, Color.Green);
                    break;
            }
        }
        private void ClearUser(Color color)
        {
            // Creates the bitmap only if it is absent; an existing one is refilled at its current
            // size.
            if (User == null)
            {
                if (PageCount == -1)
                    User = new Bitmap(25, 1);
                else
                    User = new Bitmap(25, PageCount);
            }
            using (Graphics g = Graphics.FromImage(User))
                g.Clear(color);
        }

        /// <summary>
        /// Holds the pixel position of one game: Page is the zero-based row and Number is the
        /// column. Update sets Finished.
        /// </summary>
        public class GameLocation
        {
            public bool Finished;
            public int Page;
            public int Number;
            public GameLocation(int Page, int Number)
            {
                this.Page = Page;
                this.Number = Number;
            }
        }

    }
}
