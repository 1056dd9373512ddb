/*
 * Two ITypeSet classes list types to register: one yields the MIME read and write streams, the
 * other the NBCompact, BER, HTML writer, MIME header and S4450 serialization types, plus binary
 * reader and writer extensions.
 */
using System.Collections.Generic;
using Common;
using Serialization.MIME;
using Serialization.NBCompact;
using Serialization.BER;
using Serialization.S4450;
using Serialization.HTML;
using Serialization.MIME.Headers;

namespace Serialization
{
    class MimeSerializationTypeSet : ITypeSet
	{
		public IEnumerable<System.Type> GetTypes()
		{
			yield return typeof(MimeReadStream);
			yield return typeof(MimeWriteStream);
		}
	}

	class SerializationComponentTypeSet : ITypeSet
	{
		public IEnumerable<System.Type> GetTypes()
		{
			yield return typeof(NBCompactSerializer);
			yield return typeof(NBCompactDeserializer);

			yield return typeof(NBCompactTypeMapBuilder);

			// BERTypeSet is yielded in place of the separate BER types, which it lists in its own
			// array.
			yield return typeof(BERTypeSet);

			yield return typeof(BrowserHtmlWriter);

            //Mime Headers
            yield return typeof(MailHeaderNames);
            yield return typeof(MimeHeaderFactory);

			yield return typeof(S4450SerializerBase);
			yield return typeof(S4450.IS4450SerializerExtensions);
			yield return typeof(BinaryReaderWriterExtensions);
		}
	}


}
