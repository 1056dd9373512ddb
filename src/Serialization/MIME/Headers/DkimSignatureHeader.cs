namespace Serialization.MIME.Headers
{
    /// <summary>
    /// The DKIM-Signature header (RFC 4871); the digestors hash it last and without its line end.
    /// </summary>
    public class DkimSignatureHeader : IMimeHeader
    {
        public string Name { get; }
        public string Value { get; }

        public DkimSignatureHeader(string key, string value)
        {
            Name = key;
            Value = value;
        }
    }
}
