namespace Common.Tokens
{
    /// <summary>
    /// The character '['.
    /// </summary>
    public class SquareBracketLeft : BracketOpen
    {
        public SquareBracketLeft()
            : base("[")
        {
        }
    }
}
