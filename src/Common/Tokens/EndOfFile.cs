namespace Common.Tokens
{
    /// <summary>
    /// Marks the end of the text.
    /// </summary>
    public class EndOfFile : FileDelimiter
    {
        public EndOfFile()
            : base("")
        {
        }
    }
}
