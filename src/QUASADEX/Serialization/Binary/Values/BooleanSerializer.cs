/*
 * Encodes a bool as the number 1 or 0; on read any nonzero number is true, so 5 reads back as
 * true.
 */
using QUASADEX.Attributes;

namespace QUASADEX.Serialization.Binary.Values
{
    class BooleanSerializer : QUASADEX.Serialization.Binary.Abstract.ValueSerializer
    {
        public override SyntaxIdentifier ID => SyntaxIdentifier.Boolean;

        public override void Write(object value, ISerializationWriter writer)
        {
            writer.WriteNumber((bool)value ? 1 : 0);
        }

        public override object Read(ISerializationReader reader)
        {
            return (reader.ReadNumber() != 0);
        }
    }
}
