namespace Common.Tokenization
{
    /// <summary>
    /// Where a token was read: the text's base URI, and the index, line and column of its first
    /// character.
    /// </summary>
    public interface ITokenLocation
    {
        string BaseURI { get; }
        int StartPosition { get; }
        int Line { get; }
        int Column { get; }
    }
}
