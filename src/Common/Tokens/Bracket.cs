namespace Common.Tokens
{
    /// <summary>
    /// Opening or closing bracket of any shape.
    /// </summary>
    public abstract class Bracket : TokenClass
    {
        protected Bracket(string value)
            : base(value)
        {
        }
    }
}
