namespace QUASADEX.Language.Syntax
{
    using Attributes;

    /// <summary>
    /// A key and its value; a key given without a value has a null value.
    /// </summary>
    public class KeyValuePairSyntax
    {
        [SerializationSyntax(1)]
        public string Key;

        [SerializationSyntax(2)]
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
