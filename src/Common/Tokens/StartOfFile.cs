namespace Common.Tokens
{
    /// <summary>
    /// Marks the start of the text.
    /// </summary>
    public class StartOfFile : FileDelimiter
    {
        public StartOfFile()
            : base("")
        {
        }
    }
}
