using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

using GoUtils;

namespace PatternLibrary
{
    /// <summary>
    /// Finds the moves played from a position in a database of SGF game records.
    /// </summary>
    public class PatternMatcher
    {
        string fileName;
        int boardSize;

        /// <summary>
        /// The moves played from each position, in the order the file first shows them.
        /// </summary>
        Dictionary<string, List<SearchResult>> positions = new Dictionary<string, List<SearchResult>>();

        /// <summary>
        /// Make a matcher for the games of one board size.
        /// </summary>
        /// <param name="fileName">The database file; null for Patterns.db beside the program.</param>
        /// <param name="boardSize">The size of the board.</param>
        public PatternMatcher(string fileName, int boardSize)
        {
            this.fileName = fileName ?? Path.Combine(AppContext.BaseDirectory, "Patterns.db");
            this.boardSize = boardSize;
        }

        /// <summary>
        /// Reads the SGF games of the matcher's board size (no SZ means 19) and records each move
        /// with the position it was played from and the game's winner.
        /// </summary>
        public void Load()
        {
            string text = File.ReadAllText(fileName);

            // Each token is "(", ")" or a property name with its first value.
            MatchCollection tokens = Regex.Matches(text, @"[()]|([A-Z]+)\s*\[((?:\\.|[^\\\]])*)\]");

            int depth = 0;
            int size = 19;
            Color? winner = null;
            List<Stone> moves = new List<Stone>();

            foreach (Match t in tokens)
            {
                string name = t.Groups[1].Value;
                string value = t.Groups[2].Value;

                if (t.Value == "(")
                {
                    // A new game starts at the outermost bracket.
                    if (depth++ == 0)
                    {
                        size = 19;
                        winner = null;
                        moves = new List<Stone>();
                    }
                }
                else if (t.Value == ")")
                {
                    if (--depth == 0 && size == boardSize)
                    {
                        AddGame(moves, winner);
                    }
                }
                else if (name == "SZ")
                {
                    size = int.Parse(value);
                }
                else if (name == "RE")
                {
                    // "B+R", "W+2.5"; "0", "?" and "Void" have no winner.
                    if (value.StartsWith("B"))
                        winner = Color.Black;
                    else if (value.StartsWith("W"))
                        winner = Color.White;
                }
                else if (name == "B" || name == "W")
                {
                    Color color = name == "B" ? Color.Black : Color.White;

                    // B[] is a pass, and so is B[tt] on boards up to 19.
                    if (value == "" || (value == "tt" && boardSize <= 19))
                        moves.Add(new Stone(-1, -1, color));
                    else
                        moves.Add(new Stone(value[0] - 'a', value[1] - 'a', color));
                }
            }
        }

        /// <summary>
        /// Replays a game, counting each move under the position before it.
        /// </summary>
        private void AddGame(List<Stone> moves, Color? winner)
        {
            Board board = new Board(boardSize);

            foreach (Stone move in moves)
            {
                string black, white;
                board.GetStonesAsSgfCoords(out black, out white);

                string key = Key(black, white, move.Color, boardSize);
                List<SearchResult> results;
                if (!positions.TryGetValue(key, out results))
                {
                    results = new List<SearchResult>();
                    positions[key] = results;
                }

                SearchResult r = results.Find(delegate(SearchResult s) { return s.x == move.x && s.y == move.y; });
                if (r == null)
                {
                    r = new SearchResult { x = move.x, y = move.y };
                    results.Add(r);
                }

                r.NoOfGames++;
                if (winner != null)
                {
                    r.NoOfGamesWithWinner++;
                    if (winner == move.Color)
                        r.NoOfWins++;
                }

                board.AddStone(move);
            }
        }

        /// <summary>
        /// The moves played from the position with nextColor to move, most games first and, on a
        /// tie, in the order the file first shows them; empty for a position not in the database.
        /// </summary>
        public SearchResult[] Search(string black, string white, Color nextColor, int boardSize)
        {
            List<SearchResult> results;
            if (!positions.TryGetValue(Key(black, white, nextColor, boardSize), out results))
                return new SearchResult[0];

            // OrderByDescending keeps the order of equal counts.
            return results.OrderByDescending(r => r.NoOfGames).ToArray();
        }

        private static string Key(string black, string white, Color nextColor, int boardSize)
        {
            return String.Format("{0} {1} {2} {3}", boardSize, black, white, nextColor);
        }
    }
}
