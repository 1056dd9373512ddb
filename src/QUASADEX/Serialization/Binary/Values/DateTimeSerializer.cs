/*
 * Stores a DateTime as its tick count only, so the Kind is lost and values read back as
 * Unspecified; for example, DateTime.MinValue is written as 0. A value that is not a DateTime is
 * rejected with an ArgumentException.
 */
using System;
using QUASADEX.Attributes;
using QUASADEX.RuntimeTypes;

namespace QUASADEX.Serialization.Binary.Values
{
    class DateTimeSerializer : QUASADEX.Serialization.Binary.Abstract.ValueSerializer
    {
        public override SyntaxIdentifier ID => SyntaxIdentifier.DateTime;

        public override void Write(object value, ISerializationWriter writer)
        {
            if (value is DateTime dt)
            {
                writer.WriteNumber(dt.Ticks);
            }
            else throw new System.ArgumentException("E3566-18: datetime serializer expected [DateTime] argument.");
        }

        public override object Read(ISerializationReader reader)
        {
            return new DateTime(reader.ReadNumber());
        }
    }
}
