/*
 * Serializes byte arrays by delegating both directions to the matching buffer helpers in
 * Common.NBInterfaceExtensions, so the read side consumes exactly what the write side produced.
 */
using QUASADEX.Attributes;
using Common;

namespace QUASADEX.Serialization.Binary.Values
{
    class ByteArraySerializer : QUASADEX.Serialization.Binary.Abstract.ValueSerializer
    {
        public override SyntaxIdentifier ID => SyntaxIdentifier.ByteArray;

        public override void Write(object value, ISerializationWriter writer)
        {
            Common.NBInterfaceExtensions.WriteLengthBuffer(writer, (byte[])value);
        }

        public override object Read(ISerializationReader reader)
        {
            return Common.NBInterfaceExtensions.ReadLengthBuffer(reader);
        }
    }
}
