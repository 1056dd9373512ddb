/*
 * Base for per-type value codecs: each subclass declares its SyntaxIdentifier and writes or reads
 * one value.
 */
using QUASADEX.Attributes;
using Common;

namespace QUASADEX.Serialization.Binary.Abstract
{
	internal abstract class ValueSerializer
	{
		public abstract SyntaxIdentifier ID { get; }
		public abstract void Write(object value, ISerializationWriter writer);
		public abstract object Read(ISerializationReader reader);
	}
}
