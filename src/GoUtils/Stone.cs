namespace GoUtils
{
    /// <summary>
    /// A stone or a pass. x counts from 0 on the left, y from 0 at the top, as in SGF; a pass is
    /// (-1, -1).
    /// </summary>
    public class Stone
    {
        /// <summary>
        /// The column, from 0 on the left.
        /// </summary>
        public readonly int x;

        /// <summary>
        /// The row, from 0 at the top.
        /// </summary>
        public readonly int y;

        /// <summary>
        /// The colour of the stone.
        /// </summary>
        public readonly Color Color;

        /// <summary>
        /// Make a stone, or a pass with x and y at -1.
        /// </summary>
        public Stone(int x, int y, Color color)
        {
            this.x = x;
            this.y = y;
            Color = color;
        }

        /// <summary>
        /// The other colour.
        /// </summary>
        public static Color InvertColor(Color color)
        {
            return color == Color.Black ? Color.White : Color.Black;
        }
    }
}
