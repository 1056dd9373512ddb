namespace Common.Tokens
{
    /// <summary>
    /// The character '{'.
    /// </summary>
    public class CurlyBracketLeft : BracketOpen
    {
        public CurlyBracketLeft()
            : base("{")
        {
        }
    }
}
