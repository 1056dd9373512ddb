namespace Serialization.MIME.Headers
{
    /// <summary>
    /// A header whose value is one or more message identifiers (RFC 5322 msg-id), as Message-ID,
    /// In-Reply-To and References.
    /// </summary>
    public class IdentificationHeader : IMimeHeader
    {
        public string Name { get; }
        public string Value { get; }

        public IdentificationHeader(string key, string value)
        {
            Name = key;
            Value = value;
        }
    }
}
