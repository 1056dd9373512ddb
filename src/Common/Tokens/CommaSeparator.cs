namespace Common.Tokens
{
    /// <summary>
    /// The character ','.
    /// </summary>
    public class CommaSeparator : Separator
    {
        public CommaSeparator()
            : base(",")
        {
        }
    }
}
