namespace Common.Tokens
{
    /// <summary>
    /// The character '('.
    /// </summary>
    public class ParenthesisLeft : BracketOpen
    {
        public ParenthesisLeft()
            : base("(")
        {
        }
    }
}
