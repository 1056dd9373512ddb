/*
 * Encodes ServiceMessage requests and responses as BER and decodes them back. A message is one
 * sequence holding an integer kind (1 for a request, 2 otherwise), the interface's short type
 * name, the method name, the handle, and then one element per entry of Elements, in order. Values
 * are mapped by CLR type on the way out and by tag on the way in, so some do not return as the
 * same type: enums and longs come back as long, and collections come back as List<object>.
 * ServiceMessage.Get converts these back when stubs and proxies read the entries positionally.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.IO;
using Serialization.BER;
using Security.Interfaces.KeyStores;
using Common;

namespace Security.Serialization
{
    public class ServiceMessageSerializer
    {
        /// <summary>
        /// KeyTag and KeyInfoTag open nested elements and are marked true. SecurityMethodTag labels
        /// a single string value and is marked false.
        /// </summary>
        public static readonly Tag KeyTag = new Tag(TagClass.APPLICATION, true, 1);
        public static readonly Tag SecurityMethodTag = new Tag(TagClass.APPLICATION, false, 2);
        public static readonly Tag KeyInfoTag = new Tag(TagClass.APPLICATION, true, 3);

        /// <summary>
        /// When a derived class sets this, Serialize logs the pretty-printed BER document after
        /// writing it.
        /// </summary>
        protected bool Verbose = false;

        public void Serialize(ServiceMessage message, Stream stream)
        {
            BERWriter writer = new BERWriter(stream);

            writer.WriteStartSequence();
            writer.WriteInteger((message is ServiceRequest) ? 1 : 2);
            // Only Type.Name is written, without namespace or assembly, so Deserialize has to
            // resolve the short name through PartialTypeResolver.
            writer.WriteUTF8String(message.InterfaceType.Name);
            writer.WriteUTF8String(message.MethodName);
            // A null handle is written as an empty string, so after a round trip Handle reads ""
            // rather than null.
            string handle = message.Handle ?? string.Empty;
            writer.WriteUTF8String(handle);

            foreach(object element in message.Elements)
            {
                SerializeElement(element, writer);
            }

            // Closes the sequence opened by WriteStartSequence; the reader's element loop stops at
            // this end.
            writer.WriteEndElement();

            if (this.Verbose)
            {
                Log.CreateDebug().WithHeader("M2173-29: RKS message [{0}] serialized:", message).WithData(writer.DocumentNode.ToPrettyString()).Submit();
            }
        }

        public ServiceMessage Deserialize(Stream stream)
        {
            BERReader reader = new BERReader(stream);

            reader.ReadStartSequence();
            int type = reader.ReadInt32();

            ServiceMessage message;
            switch (type)
            {
                case 1:
                    message = new ServiceRequest();
                    break;
                case 2:
                    message = new ServiceResponse();
                    break;
                default:
                    // Any kind other than 1 or 2 throws before the names are read.
                    throw new ArgumentException();
            }
            
            message.InterfaceType = PartialTypeResolver.Resolve(reader.ReadUTF8String());
            message.MethodName = reader.ReadUTF8String();
            message.Handle = reader.ReadUTF8String();

            Tag tag;
            // Each Read moves to the next node and returns its tag, which selects the decoding;
            // the end tag of the outer sequence ends the loop.
            while(!(tag = reader.Read()).IsEndTag)
            {
                message.Elements.Add(DeserializeElement(tag, reader));
            }

            return message;
        }

        /// <summary>
        /// The order of checks matters: null is tested first because GetType would throw on it.
        /// Arrays of reference types such as Key[] or string[] match IEnumerable&lt;object&gt; by
        /// covariance and become a SET_OF; for example, two keys become a set holding two KeyTag
        /// elements.
        /// </summary>
        private void SerializeElement(object element, BERWriter writer)
        {
            if(element == null)
            {
                writer.WriteNull();
            }
            else if(element is string)
            {
                writer.WriteUTF8String((string)element);
            }
            else if(element is byte[])
            {
                writer.WriteOctetString((byte[])element);
            }
            else if(element is long)
            {
                writer.WriteInt64((long)element);
            }
            else if(element is Key)
            {
                SerializeKey((Key)element, writer);
            }
            else if(element is bool)
            {
                // Written as integer 1 or 0 under the BOOLEAN tag, so the decoder sees BOOLEAN and
                // returns a bool rather than a long.
                writer.WriteInteger((bool)element ? 1 : 0, UniversalTags.BOOLEAN);
            }
            else if(element.GetType().IsEnum)
            {
                // The unboxing cast needs the enum's underlying type to be int. Decoding yields a
                // long, which Get turns back into the enum with Enum.ToObject.
                writer.WriteInteger((int)element);
            }
            else if(element is IEnumerable<object>)
            {
                SerializeCollection((IEnumerable<object>)element, writer);
            }
            else if(element is SecurityMethod)
            {
                // Only the runtime type's short name is written, not the instance's state;
                // decoding creates a fresh instance through its parameterless constructor.
                writer.WriteUTF8String(element.GetType().Name, SecurityMethodTag);
            }
            else if(element is KeyInfo)
            {
                SerializeKeyInfo((KeyInfo)element, writer);
            }
            else
            {
                // Types not matched above throw here, including int and other numeric types
                // besides long, and arrays of value types other than byte.
                throw new Exception($"E2173-19: key-store message serializer does not support [{element.GetType().FullName}].");
            }
        }

        private void SerializeCollection(IEnumerable<object> collection, BERWriter writer)
        {
            // A SET_OF whose children are encoded with the same rules, so nested collections
            // become nested sets.
            writer.WriteStartElement(UniversalTags.SET_OF);

            foreach (object element in collection)
            {
                SerializeElement(element, writer);
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// The caller has already called Read, so reader.Node is the element whose tag is passed
        /// in. Primitive values are taken from the node, while keys, sets and key infos read their
        /// children. An INTEGER comes back as long whatever was written, whether an enum or a long.
        /// </summary>
        private object DeserializeElement(Tag tag, BERReader reader)
        {
            if (tag == UniversalTags.UTF8String)
            {
                return reader.Node.GetUTF8String();
            }

            if (tag == UniversalTags.INTEGER)
            {
                return reader.Node.GetInt64();
            }

            if (tag == UniversalTags.OCTET_STRING)
            {
                return reader.Node.Value;
            }

            if (tag == UniversalTags.BOOLEAN)
            {
                return reader.Node.GetBooleanValue();
            }

            if (tag == KeyTag)
            {
                return DeserializeKey(reader);
            }

            if (tag == UniversalTags.NULL)
            {
                return null;
            }

            if (tag == UniversalTags.SET_OF)
            {
                return DeserializeCollection(reader);
            }

            if(tag == SecurityMethodTag)
            {
                return DeserializeSecurityMethod(reader.Node.GetUTF8String());
            }

            if(tag == KeyInfoTag)
            {
                return DeserializeKeyInfo(reader);
            }

            // An unknown tag throws, so the rest of the message is not decoded.
            throw new ArgumentException($"E2173-32: unexpected tag {tag}.");
        }

        /// <summary>
        /// Only types assignable to SecurityMethod are instantiated. A name that does not resolve,
        /// or resolves to another type, throws NotSupportedException.
        /// </summary>
        private object DeserializeSecurityMethod(string typename)
        {
            object instance;

            Type type = PartialTypeResolver.Resolve(typename);

            if(type == null || !typeof(SecurityMethod).IsAssignableFrom(type))
            {
                throw new NotSupportedException($"E2173-36: type [{typename}] is not a security method.");
            }

            instance = Activator.CreateInstance(type);

            return instance;
        }

        private object DeserializeCollection(BERReader reader)
        {
            // Reads children until the set's end tag; a nested set becomes a nested List<object>.
            List<object> collection = new List<object>();

            Tag tag;
            while(!(tag = reader.Read()).IsEndTag)
            {
                collection.Add(DeserializeElement(tag, reader));
            }

            return collection;
        }

        /// <summary>
        /// Layout inside KeyTag: ID as an octet string, a NULL in the algorithm identifier slot, a
        /// flags integer, then the raw data. Bit 0 of the flags is HasPrivate, so a key with a
        /// private part writes 1 and a public-only key writes 0.
        /// </summary>
        private void SerializeKey(Key key, BERWriter writer)
        {
            writer.WriteStartElement(KeyTag);

            long flags = 0;
            if(key.HasPrivate)
                flags |= 1;

            writer.WriteOctetString(key.ID);
            writer.WriteNull();
            writer.WriteInt64(flags);
            writer.WriteOctetString(key.RawData);

            writer.WriteEndElement();
        }

        private Key DeserializeKey(BERReader reader)
        {
            Key key = new Key();

            key.ID = reader.ReadOctetString();

            // Reads the slot written as NULL by SerializeKey; any other tag is rejected.
            reader.Read();
            if(reader.Node.Tag != UniversalTags.NULL)
            {
                throw new NotSupportedException(
                    $"E2360-06: algorithm identifier [{reader.Node.Tag}] was not supported.");
            }

            long flags = reader.ReadInt64();
            key.HasPrivate = (flags & 1) != 0;

            key.RawData = reader.ReadOctetString();

            // Consumes the end of the KeyTag element so the caller's next Read lands on the
            // following element.
            reader.ReadEndElement();

            return key;
        }

        /// <summary>
        /// Nests a full key element, then a flags integer and the labels joined by ';'. For
        /// example, AllowExport plus IsPersisted gives 0x1 | 0x4 = 5, and labels "a" and "b" give
        /// "a;b".
        /// </summary>
        private void SerializeKeyInfo(KeyInfo element, BERWriter writer)
        {
            writer.WriteStartElement(KeyInfoTag);

            SerializeKey(element.Key, writer);

            long flags
                = (element.AllowExport ? 0x1 : 0) |
                  (element.IsTrusted ? 0x2 : 0) |
                  (element.IsPersisted ? 0x4 : 0) |
                  (element.IsShared ? 0x8 : 0);

            writer.WriteInt64(flags);

            // A null Labels is written as an empty string and decodes as an empty array, not null.
            string labels = element.Labels == null ? string.Empty : element.Labels.ToSeparatorList(";");

            writer.WriteUTF8String(labels);

            writer.WriteEndElement();
        }

        private KeyInfo DeserializeKeyInfo(BERReader reader)
        {
            KeyInfo info = new KeyInfo();

            // Steps into the nested key element before DeserializeKey reads its children; the
            // reads must mirror the write order of SerializeKeyInfo.
            reader.Read(KeyTag);

            info.Key = DeserializeKey(reader);

            long flags = reader.ReadInt64();

            string labeltext = reader.ReadUTF8String();

            reader.ReadEndElement();

            info.AllowExport = (flags & 0x1) != 0;
            info.IsTrusted = (flags & 0x2) != 0;
            info.IsPersisted = (flags & 0x4) != 0;
            info.IsShared = (flags & 0x8) != 0;

            // An empty string is mapped to an empty array because "".Split(';') would give one
            // empty label.
            info.Labels = (labeltext.Length == 0) ? new string[] {} : labeltext.Split(';');

            return info;
        }
    }

    /// <summary>
    /// Elements works as a positional queue: Set appends and Get removes from the front, so values
    /// must be read in the same order they were added.
    /// </summary>
    public abstract class ServiceMessage
    {        
        public Type InterfaceType;
        public string MethodName;
        public string Handle;
        public List<object> Elements = new List<object>();

        public void Set(object o)
        {
            Elements.Add(o);
        }

        public T Get<T>()
        {
            T result;

            // Get on an empty list throws ArgumentOutOfRangeException from the list indexer.
            object element = Elements[0];
            Elements.RemoveAt(0);
            if(element == null)
            {
                // A null element gives default(T), which is 0 or false for value types.
                result = default(T);
            }
            else if(typeof(T).IsEnum)
            {
                // Expects the boxed long that decoding produces for INTEGER; for example, a wire
                // value of 3 becomes the enum member whose value is 3.
                result = (T)Enum.ToObject(typeof(T), (long)element);
            }
            else if(element is T)
            {
                result = (T)element;
            }
            else if(typeof(T).IsArray)
            {
                Type etype = typeof(T).GetElementType();
                result = (T) GetArray(etype, (IEnumerable<object>) element);
            }
            else
            {
                throw new ArgumentException($"E2173-28: unable to process type [{typeof(T).FullName}].");
            }

            return result;
        }

        /// <summary>
        /// Copies each element into a List of the element type, then uses ArrayList.ToArray to
        /// produce a typed array; two Key elements become a Key[2]. An element of another type
        /// throws, and a null element throws NullReferenceException at GetType.
        /// </summary>
        private object GetArray(Type etype, IEnumerable<object> collection)
        {
            Type listtype = typeof (List<>).MakeGenericType(etype);
            IList list = (IList) Activator.CreateInstance(listtype);

            foreach(var element in collection)
            {
                if(etype.IsAssignableFrom(element.GetType()))
                {
                    list.Add(element);
                }
                else
                {
                    throw new ArgumentException($"E2173-35: collection element [{element}] is not assignable to [{etype}].");
                }
            }

            return new ArrayList(list).ToArray(etype);
        }
    }

    public class ServiceRequest : ServiceMessage
    {
    }

    public class ServiceResponse : ServiceMessage
    {
    }
}
