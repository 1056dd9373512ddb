namespace Common.Tokens
{
    /// <summary>
    /// Any single character that no other token kind takes.
    /// </summary>
    public class Character : Token
    {
        public Character(string value)
            : base(value)
        {
        }
    }
}
