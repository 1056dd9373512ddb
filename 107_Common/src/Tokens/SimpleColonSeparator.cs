namespace Common.Tokens
{
    /// <summary>
    /// The character ':'.
    /// </summary>
    public class SimpleColonSeparator : Separator
    {
        public SimpleColonSeparator()
            : base(":")
        {
        }
    }
}
