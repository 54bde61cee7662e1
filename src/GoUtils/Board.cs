using System.Text;

namespace GoUtils
{
    /// <summary>
    /// The stones on a square board, with no capture rules.
    /// </summary>
    public class Board
    {
        Stone[,] points;

        /// <summary>
        /// The last stone or pass added; null on a new board.
        /// </summary>
        public Stone LastMove;

        /// <summary>
        /// Make an empty board.
        /// </summary>
        /// <param name="size">The number of lines each way.</param>
        public Board(int size)
        {
            points = new Stone[size, size];
        }

        /// <summary>
        /// Puts the stone on its point, replacing any stone there; a pass puts nothing down.
        /// Either way it becomes the last move.
        /// </summary>
        public void AddStone(Stone s)
        {
            if (s.x != -1 && s.y != -1)
            {
                points[s.x, s.y] = s;
            }

            LastMove = s;
        }

        /// <summary>
        /// Each colour's stones as SGF points ('a' + x, then 'a' + y), row by row from the top, so
        /// the same stones always give the same strings.
        /// </summary>
        public void GetStonesAsSgfCoords(out string black, out string white)
        {
            StringBuilder blackStones = new StringBuilder();
            StringBuilder whiteStones = new StringBuilder();

            for (int y = 0; y < points.GetLength(1); y++)
            {
                for (int x = 0; x < points.GetLength(0); x++)
                {
                    Stone s = points[x, y];

                    if (s != null)
                    {
                        StringBuilder sb = s.Color == Color.Black ? blackStones : whiteStones;
                        sb.Append((char)('a' + x));
                        sb.Append((char)('a' + y));
                    }
                }
            }

            black = blackStones.ToString();
            white = whiteStones.ToString();
        }
    }
}
