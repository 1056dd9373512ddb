namespace Common.Tokens
{
    /// <summary>
    /// The character ']'.
    /// </summary>
    public class SquareBracketRight : BracketClose
    {
        public SquareBracketRight()
            : base("]")
        {
        }
    }
}
