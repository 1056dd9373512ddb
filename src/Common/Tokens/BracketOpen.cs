namespace Common.Tokens
{
    /// <summary>
    /// Opening bracket of any shape.
    /// </summary>
    public abstract class BracketOpen : Bracket
    {
        protected BracketOpen(string value)
            : base(value)
        {
        }
    }
}
