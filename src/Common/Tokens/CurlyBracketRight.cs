namespace Common.Tokens
{
    /// <summary>
    /// The character '}'.
    /// </summary>
    public class CurlyBracketRight : BracketClose
    {
        public CurlyBracketRight()
            : base("}")
        {
        }
    }
}
