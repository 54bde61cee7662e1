namespace GoUtils
{
    /// <summary>
    /// The colour of a stone or of the side to move.
    /// </summary>
    public enum Color
    {
        Black, White
    }
}
