namespace PatternLibrary
{
    /// <summary>
    /// A move played from a position in the database, with the games that played it.
    /// </summary>
    public class SearchResult
    {
        /// <summary>
        /// The column of the move, from 0 on the left; -1 for a pass.
        /// </summary>
        public int x;

        /// <summary>
        /// The row of the move, from 0 at the top; -1 for a pass.
        /// </summary>
        public int y;

        /// <summary>
        /// How many games played the move from the position.
        /// </summary>
        public uint NoOfGames;

        /// <summary>
        /// How many of those games the side that played the move won.
        /// </summary>
        public uint NoOfWins;

        /// <summary>
        /// How many of those games have a winner.
        /// </summary>
        public uint NoOfGamesWithWinner;
    }
}
