namespace Common.Tokens
{
    /// <summary>
    /// A run of blanks, tabs and line breaks.
    /// </summary>
    public class Whitespace : Token
    {
        public Whitespace(string value)
            : base(value)
        {
        }
    }
}
