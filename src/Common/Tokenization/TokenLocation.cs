namespace Common.Tokenization
{
    /// <summary>
    /// Location of a token read by a TokenReader.
    /// </summary>
    internal class TokenLocation : ITokenLocation
    {
        public TokenLocation(string baseuri, int line, int column, int startposition)
        {
            BaseURI = baseuri;
            Line = line;
            Column = column;
            StartPosition = startposition;
        }

        public string BaseURI { get; }
        public int Line { get; }
        public int Column { get; }
        public int StartPosition { get; }

        public override string ToString()
        {
            return (BaseURI ?? "") + "(" + Line + "," + Column + ")";
        }
    }
}
