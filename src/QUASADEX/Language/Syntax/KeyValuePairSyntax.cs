namespace QUASADEX.Language.Syntax
{
    /// <summary>
    /// A named value, for example one parameter of a command.
    /// </summary>
    public class KeyValuePairSyntax
    {
        public string Key;

        public object Value;

        public KeyValuePairSyntax()
        {
        }

        public KeyValuePairSyntax(string key, object value)
        {
            Key = key;
            Value = value;
        }
    }
}
