namespace Common.Tokens
{
    /// <summary>
    /// The character ';'.
    /// </summary>
    public class Semicolon : Interpunction
    {
        public Semicolon()
            : base(";")
        {
        }
    }
}
