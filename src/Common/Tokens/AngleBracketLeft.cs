namespace Common.Tokens
{
    /// <summary>
    /// The character '&lt;'.
    /// </summary>
    public class AngleBracketLeft : BracketOpen
    {
        public AngleBracketLeft()
            : base("<")
        {
        }
    }
}
