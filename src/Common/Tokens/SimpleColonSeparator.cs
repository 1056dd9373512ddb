namespace Common.Tokens
{
    /// <summary>
    /// The character ':'.
    /// </summary>
    public class SimpleColonSeparator : ColonSeparator
    {
        public SimpleColonSeparator()
            : base(":")
        {
        }
    }
}
