using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Serialization.S4450.Exceptions;
using Serialization.S4450.TagMap;

namespace Serialization.S4450
{
    /// <summary>
    /// Writes an object graph by the tag map of a type set: the type set's version, then the root
    /// object. An object is its type tag (0 for null), then each member that is not null as member
    /// tag and value, closed by member tag 0. Numbers, times and enumerations have fixed widths,
    /// strings and buffers a length, lists a count; members of other types are objects again.
    /// </summary>
    public abstract class S4450SerializerBase : IS4450Serializer
    {
        public abstract SerializationTagMap Map { get; }

        public void SerializeToWriter(BinaryWriter writer, object argument)
        {
            writer.WriteVarInt32(Map.VersionMajor);
            writer.WriteVarInt32(Map.VersionMinor);
            WriteObject(new SerializationContext(Map, writer), argument);
        }

        /// <summary>
        /// A graph written by another major version of the type set is refused.
        /// </summary>
        public object DeserializeFromReader(BinaryReader reader)
        {
            var major = reader.ReadVarInt32();
            var minor = reader.ReadVarInt32();

            if (major != Map.VersionMajor)
                throw new SerializerVersionException($"E4450-21: serializer version {major}.{minor} was not accepted, expected {Map.VersionMajor}.{Map.VersionMinor}.");

            return ReadObject(new SerializationContext(Map, reader));
        }

        public void SerializeToStream(Stream stream, object argument) => IS4450SerializerExtensions.SerializeToStream(this, stream, argument);

        public T DeserializeFromStream<T>(Stream stream) => IS4450SerializerExtensions.DeserializeFromStream<T>(this, stream);

        public byte[] SerializeToArray(object argument) => IS4450SerializerExtensions.SerializeToArray(this, argument);

        public T DeserializeFromBuffer<T>(byte[] buffer) => IS4450SerializerExtensions.DeserializeFromBuffer<T>(this, buffer);

        #region Objects

        private static void WriteObject(SerializationContext context, object value)
        {
            if (value == null)
            {
                context.Writer.WriteVarInt32(0);
                return;
            }

            var descriptor = context.Map.GetDescriptor(value.GetType());
            context.Writer.WriteVarInt32(descriptor.Tag);

            foreach (var element in descriptor.Map.OrderBy(e => e.Key).Select(e => e.Value))
            {
                var member = element.Member.GetValue(value);
                if (member == null)
                    continue;

                context.Writer.WriteVarInt32(element.Tag);
                element.Write(context, element, member);
            }

            context.Writer.WriteVarInt32(0);
        }

        private static object ReadObject(SerializationContext context)
        {
            var tag = context.Reader.ReadVarInt32();
            if (tag == 0)
                return null;

            var descriptor = context.Map.GetDescriptor(tag);
            var result = Activator.CreateInstance(descriptor.ContainerType, true);

            for (var etag = context.Reader.ReadVarInt32(); etag != 0; etag = context.Reader.ReadVarInt32())
            {
                if (!descriptor.Map.TryGetValue(etag, out var element))
                    throw new InvalidTagException($"E4450-22: member tag {etag} was not found in [{descriptor.ContainerType.Name}].");

                element.Member.SetValue(result, element.Read(context, element));
            }

            return result;
        }

        #endregion

        #region Elements

        /// <summary>
        /// A member marked with a serializer type is written by that serializer.
        /// </summary>
        public static ElementWrite GetElementWriter(Element element)
        {
            var method = GetSerializerMethod(element);
            if (method != null)
                return method.Serialize;

            var write = GetValueWriter(element.Member.Type);
            return (context, e, value) => write(context, value);
        }

        public static ElementRead GetElementReader(Element element)
        {
            var method = GetSerializerMethod(element);
            if (method != null)
                return method.Deserialize;

            var read = GetValueReader(element.Member.Type);
            return (context, e) => read(context);
        }

        private static IBinarySerializerMethod GetSerializerMethod(Element element)
        {
            var type = element.Member.Info.GetCustomAttribute<SerializerFlagsAttribute>()?.Serializer;
            return type == null ? null : (IBinarySerializerMethod)Activator.CreateInstance(type);
        }

        private static Type GetItemType(Type type)
        {
            if (type.IsArray)
                return type.GetElementType();

            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GenericTypeArguments[0] : null;
        }

        private static Action<SerializationContext, object> GetValueWriter(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;

            if (type == typeof(string)) return (c, v) => c.Writer.Write((string)v);
            if (type == typeof(byte[])) return (c, v) => { c.Writer.WriteVarInt32(((byte[])v).Length); c.Writer.Write((byte[])v); };
            if (type == typeof(bool)) return (c, v) => c.Writer.Write((bool)v);
            if (type == typeof(int)) return (c, v) => c.Writer.Write((int)v);
            if (type == typeof(long)) return (c, v) => c.Writer.Write((long)v);
            if (type == typeof(double)) return (c, v) => c.Writer.Write((double)v);
            if (type == typeof(DateTime)) return (c, v) => c.Writer.Write(((DateTime)v).ToBinary());
            if (type == typeof(TimeSpan)) return (c, v) => c.Writer.Write(((TimeSpan)v).Ticks);
            if (type.IsEnum) return (c, v) => c.Writer.Write(Convert.ToInt64(v));
            if (typeof(Exception).IsAssignableFrom(type)) return (c, v) => c.Writer.Write(((Exception)v).Message);

            var itemtype = GetItemType(type);
            if (itemtype != null)
            {
                var write = GetItemWriter(itemtype);
                return (c, v) =>
                {
                    var items = (IList)v;
                    c.Writer.WriteVarInt32(items.Count);
                    foreach (var item in items)
                        write(c, item);
                };
            }

            if (type.IsValueType)
                throw new DataElementTypeException($"E4450-23: member type [{type}] was not supported.");

            return WriteObject;
        }

        private static Func<SerializationContext, object> GetValueReader(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;

            if (type == typeof(string)) return c => c.Reader.ReadString();
            if (type == typeof(byte[])) return c => c.Reader.ReadBytes(c.Reader.ReadVarInt32());
            if (type == typeof(bool)) return c => c.Reader.ReadBoolean();
            if (type == typeof(int)) return c => c.Reader.ReadInt32();
            if (type == typeof(long)) return c => c.Reader.ReadInt64();
            if (type == typeof(double)) return c => c.Reader.ReadDouble();
            if (type == typeof(DateTime)) return c => DateTime.FromBinary(c.Reader.ReadInt64());
            if (type == typeof(TimeSpan)) return c => new TimeSpan(c.Reader.ReadInt64());
            if (type.IsEnum) return c => Enum.ToObject(type, c.Reader.ReadInt64());
            if (typeof(Exception).IsAssignableFrom(type)) return c => new Exception(c.Reader.ReadString());

            var itemtype = GetItemType(type);
            if (itemtype != null)
            {
                var read = GetItemReader(itemtype);
                return c =>
                {
                    var count = c.Reader.ReadVarInt32();
                    var items = type.IsArray ? Array.CreateInstance(itemtype, count) : (IList)Activator.CreateInstance(type);
                    for (var i = 0; i < count; i++)
                    {
                        if (type.IsArray) items[i] = read(c);
                        else items.Add(read(c));
                    }
                    return items;
                };
            }

            if (type.IsValueType)
                throw new DataElementTypeException($"E4450-24: member type [{type}] was not supported.");

            return ReadObject;
        }

        /// <summary>
        /// List items of a value kind other than objects may be null, so each carries a presence
        /// flag; objects carry their null as type tag 0.
        /// </summary>
        private static Action<SerializationContext, object> GetItemWriter(Type itemtype)
        {
            var write = GetValueWriter(itemtype);
            if (!IsNullableValue(itemtype))
                return write;

            return (c, v) =>
            {
                c.Writer.Write(v != null);
                if (v != null)
                    write(c, v);
            };
        }

        private static Func<SerializationContext, object> GetItemReader(Type itemtype)
        {
            var read = GetValueReader(itemtype);
            if (!IsNullableValue(itemtype))
                return read;

            return c => c.Reader.ReadBoolean() ? read(c) : null;
        }

        private static bool IsNullableValue(Type type)
            => type == typeof(string) || type == typeof(byte[]) || typeof(Exception).IsAssignableFrom(type) || GetItemType(type) != null;

        #endregion
    }
}
