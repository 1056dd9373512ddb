namespace Common.Tokens
{
    /// <summary>
    /// Closing bracket of any shape.
    /// </summary>
    public abstract class BracketClose : Bracket
    {
        protected BracketClose(string value)
            : base(value)
        {
        }
    }
}
