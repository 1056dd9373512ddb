namespace Common.Tokenization
{
    /// <summary>
    /// Location of a token read by a TokenReader; Offset is the index of its first character.
    /// </summary>
    internal class TokenLocation : ITokenLocation
    {
        public TokenLocation(string baseuri, int line, int column, int offset)
        {
            BaseURI = baseuri;
            Line = line;
            Column = column;
            Offset = offset;
        }

        public string BaseURI { get; }
        public int Line { get; }
        public int Column { get; }
        public int Offset { get; }

        public override string ToString()
        {
            return (BaseURI ?? "") + "(" + Line + "," + Column + ")";
        }
    }
}
