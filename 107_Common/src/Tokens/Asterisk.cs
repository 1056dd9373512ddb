namespace Common.Tokens
{
    /// <summary>
    /// The character 'AngleBracketLeft.cs'.
    /// </summary>
    public class Asterisk : Token
    {
        public Asterisk()
            : base("AngleBracketLeft.cs")
        {
        }
    }
}
