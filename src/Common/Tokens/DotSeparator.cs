namespace Common.Tokens
{
    /// <summary>
    /// The character '.'.
    /// </summary>
    public class DotSeparator : Separator
    {
        public DotSeparator()
            : base(".")
        {
        }
    }
}
