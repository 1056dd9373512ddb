namespace Common.Tokens
{
    /// <summary>
    /// Start or end of the text read.
    /// </summary>
    public abstract class FileDelimiter : TokenClass
    {
        protected FileDelimiter(string value)
            : base(value)
        {
        }
    }
}
