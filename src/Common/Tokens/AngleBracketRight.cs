namespace Common.Tokens
{
    /// <summary>
    /// The character '&gt;'.
    /// </summary>
    public class AngleBracketRight : BracketClose
    {
        public AngleBracketRight()
            : base(">")
        {
        }
    }
}
