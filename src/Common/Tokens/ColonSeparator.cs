namespace Common.Tokens
{
    /// <summary>
    /// A colon used as separator.
    /// </summary>
    public abstract class ColonSeparator : Separator
    {
        protected ColonSeparator(string value)
            : base(value)
        {
        }
    }
}
