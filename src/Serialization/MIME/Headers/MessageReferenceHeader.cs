//see also: http://www.faqs.org/rfcs/rfc3834.html

namespace Serialization.MIME.Headers
{
    /// <summary>
    /// Define the References: Header.  Describe the structure and parser.
    /// </summary>
    public class MessageReferenceHeader : IdentificationHeader
    {
        /// <summary>
        /// Establish the Reference-Header tokenizer.
        /// </summary>
		public MessageReferenceHeader(string key, string value) : base(key, value) { }
	}
}
