namespace Common.Tokens
{
    /// <summary>
    /// Character that joins or separates words, such as a dot, dash or colon.
    /// </summary>
    public abstract class Separator : TokenClass
    {
        protected Separator(string value)
            : base(value)
        {
        }
    }
}
