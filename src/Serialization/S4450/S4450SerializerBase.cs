using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Serialization.S4450.Exceptions;
using Serialization.S4450.TagMap;

namespace Serialization.S4450
{
    /// <summary>
    /// Writes an object as its type tag (0 for null), then each member that holds a value other
    /// than its default as the member tag and the value, then 0. Values: integers, enums and
    /// lengths as variable length integers, strings and byte arrays with their length, lists and
    /// arrays as count and items (a reference item after a presence byte), other objects nested
    /// the same way; a member marked [SerializerFlags(serializer: T)] is written by T.
    /// </summary>
    public abstract class S4450SerializerBase : IS4450Serializer
    {
        private delegate void ValueWrite(SerializationContext context, object value);
        private delegate object ValueRead(SerializationContext context);

        public abstract SerializationTagMap Map { get; }

        public void SerializeToWriter(BinaryWriter writer, object argument)
        {
            new SerializationContext(this, writer).WriteObject(argument);
        }

        public object DeserializeFromReader(BinaryReader reader)
        {
            return new SerializationContext(this, reader).ReadObject();
        }

        public void SerializeToStream(Stream stream, object argument) => IS4450SerializerExtensions.SerializeToStream(this, stream, argument);

        public T DeserializeFromStream<T>(Stream stream) => IS4450SerializerExtensions.DeserializeFromStream<T>(this, stream);

        public byte[] SerializeToArray(object argument) => IS4450SerializerExtensions.SerializeToArray(this, argument);

        public T DeserializeFromBuffer<T>(byte[] buffer) => IS4450SerializerExtensions.DeserializeFromBuffer<T>(this, buffer);

        public static ElementWrite GetElementWriter(Element element)
        {
            if (GetMethod(element) is IBinarySerializerMethod method)
                return method.Serialize;

            var write = GetValueWriter(element.Member.Type);
            return (context, e, value) => write(context, value);
        }

        public static ElementRead GetElementReader(Element element)
        {
            if (GetMethod(element) is IBinarySerializerMethod method)
                return method.Deserialize;

            var read = GetValueReader(element.Member.Type);
            return (context, e) => read(context);
        }

        private static IBinarySerializerMethod GetMethod(Element element)
        {
            var flags = element.Member.Info.GetCustomAttribute<SerializerFlagsAttribute>();
            return flags?.Serializer == null ? null : (IBinarySerializerMethod)Activator.CreateInstance(flags.Serializer);
        }

        internal static bool IsDefault(object value)
        {
            return value == null || (value.GetType().IsValueType && value.Equals(Activator.CreateInstance(value.GetType())));
        }

        private static ValueWrite GetValueWriter(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;

            if (type == typeof(string)) return (c, v) => c.Writer.Write((string)v);
            if (type == typeof(byte[])) return (c, v) => { var b = (byte[])v; c.Writer.WriteVarInt32(b.Length); c.Writer.Write(b); };
            if (type == typeof(bool)) return (c, v) => c.Writer.Write((bool)v);
            if (type == typeof(float)) return (c, v) => c.Writer.Write((float)v);
            if (type == typeof(double)) return (c, v) => c.Writer.Write((double)v);
            if (type == typeof(decimal)) return (c, v) => c.Writer.Write((decimal)v);
            if (type == typeof(DateTime)) return (c, v) => c.Writer.Write(((DateTime)v).ToBinary());
            if (type == typeof(TimeSpan)) return (c, v) => c.Writer.WriteVarInteger(((TimeSpan)v).Ticks);
            if (type == typeof(Guid)) return (c, v) => c.Writer.Write(((Guid)v).ToByteArray());
            if (type == typeof(ulong)) return (c, v) => c.Writer.WriteVarInteger(unchecked((long)(ulong)v));
            if (type.IsEnum || type.IsPrimitive) return (c, v) => c.Writer.WriteVarInteger(Convert.ToInt64(v));

            if (GetItemType(type) is Type itemtype)
            {
                var writeitem = GetItemWriter(itemtype);
                return (c, v) =>
                {
                    var items = (IList)v;
                    c.Writer.WriteVarInt32(items.Count);
                    foreach (var item in items)
                        writeitem(c, item);
                };
            }

            return (c, v) => c.WriteObject(v);
        }

        private static ValueRead GetValueReader(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;

            if (type == typeof(string)) return c => c.Reader.ReadString();
            if (type == typeof(byte[])) return c => c.Reader.ReadBytes(c.Reader.ReadVarInt32());
            if (type == typeof(bool)) return c => c.Reader.ReadBoolean();
            if (type == typeof(float)) return c => c.Reader.ReadSingle();
            if (type == typeof(double)) return c => c.Reader.ReadDouble();
            if (type == typeof(decimal)) return c => c.Reader.ReadDecimal();
            if (type == typeof(DateTime)) return c => DateTime.FromBinary(c.Reader.ReadInt64());
            if (type == typeof(TimeSpan)) return c => new TimeSpan(c.Reader.ReadVarInteger());
            if (type == typeof(Guid)) return c => new Guid(c.Reader.ReadBytes(16));
            if (type == typeof(ulong)) return c => unchecked((ulong)c.Reader.ReadVarInteger());
            if (type.IsEnum) return c => Enum.ToObject(type, c.Reader.ReadVarInteger());
            if (type.IsPrimitive) return c => Convert.ChangeType(c.Reader.ReadVarInteger(), type);

            if (GetItemType(type) is Type itemtype)
            {
                var readitem = GetItemReader(itemtype);
                return c =>
                {
                    var count = c.Reader.ReadVarInt32();
                    var items = type.IsArray ? (IList)Array.CreateInstance(itemtype, count) : (IList)Activator.CreateInstance(type);
                    for (int i = 0; i < count; i++)
                    {
                        if (type.IsArray)
                            items[i] = readitem(c);
                        else
                            items.Add(readitem(c));
                    }
                    return items;
                };
            }

            return c => c.ReadObject();
        }

        private static ValueWrite GetItemWriter(Type itemtype)
        {
            var write = GetValueWriter(itemtype);
            if (itemtype.IsValueType && Nullable.GetUnderlyingType(itemtype) == null)
                return write;

            return (c, v) =>
            {
                c.Writer.Write(v != null);
                if (v != null)
                    write(c, v);
            };
        }

        private static ValueRead GetItemReader(Type itemtype)
        {
            var read = GetValueReader(itemtype);
            if (itemtype.IsValueType && Nullable.GetUnderlyingType(itemtype) == null)
                return read;

            return c => c.Reader.ReadBoolean() ? read(c) : null;
        }

        /// <summary>
        /// The item type of an array other than byte[], or of a List&lt;T&gt;; else null.
        /// </summary>
        private static Type GetItemType(Type type)
        {
            if (type.IsArray && type != typeof(byte[]))
                return type.GetElementType();

            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                return type.GenericTypeArguments[0];

            return null;
        }
    }
}
