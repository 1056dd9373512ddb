namespace Common.Tokens
{
    /// <summary>
    /// The character ')'.
    /// </summary>
    public class ParenthesisRight : BracketClose
    {
        public ParenthesisRight()
            : base(")")
        {
        }
    }
}
