/*
 * Converts an object graph to a tagged binary stream and back. Each object is written as its type
 * number, then one (member number, value) pair for each member that is not a default, then a 0
 * terminator. Deserialize mirrors this: it reads the type number and fills a new instance until it
 * reads member tag 0. Nested objects and arrays recurse through SerializeObject and
 * DeserializeObject. Reflection member maps are cached per type in a static dictionary that all
 * instances share.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using QUASADEX.Attributes;
using Common;
using QUASADEX.Exceptions;

namespace QUASADEX.Serialization
{
    public class BinarySerializer
    {
        /// <summary>
        /// Keyed by runtime type and filled lazily under a lock, so each type is reflected only
        /// once per process.
        /// </summary>
        static readonly Dictionary<Type, MemberMap> _membermaps = new Dictionary<Type, MemberMap>();

        readonly Common.SerializationTypeCollection _types;
        /// <summary>
        /// Holds the stream only for the duration of a Serialize or Deserialize call and is reset
        /// to null in the finally block.
        /// </summary>
        Stream _output = null;
        Stream _input = null;

        protected Stream Output { get { return _output; } }
        protected Stream Input { get { return _input; } }

        public BinarySerializer(Common.SerializationTypeCollection types)
        {
            _types = types ?? throw new ArgumentNullException();
        }

        public void Serialize(object argument, Stream content)
        {
            try
            {
                _output = content;
                SerializeObject(argument);
            }
            finally
            {
                _output = null;
            }
        }

        public object Deserialize(Stream content)
        {
            try
            {
                _input = content;
                // The first varint is the root object's type number; DeserializeObject expects the
                // tag to be read already.
                long type = _input.ReadVarInteger();
                return DeserializeObject((int) type);
            }
            finally
            {
                _input = null;
            }
        }

        /// <summary>
        /// Writing the runtime type's tag rather than the declared type's tag lets a member
        /// declared as a base class hold a derived instance and read back as that derived type.
        /// </summary>
        private void SerializeObject(object o)
        {
            Type runtimetype = o.GetType();
            WriteObjectTag(GetTypeTag(runtimetype));

            MemberMap map = GetMemberMap(runtimetype);
            // Members come out in ascending member-number order because the map is a SortedList.
            foreach (KeyValuePair<int, FieldOrPropertyMember> item in map.Map)
            {
                // object member
                FieldOrPropertyMember member = item.Value;

                object value = member.GetValue(o);
                // Skipped members are simply absent on read, so they keep whatever the
                // parameterless constructor assigns.
                if (IsDefaultValue(member.Type, value))
                {
                    continue;
                }
                WriteMemberTag(item.Key);
                WriteValue(member.Type, value);
            }
            WriteObjectEnd();
        }

        private bool IsDefaultValue(Type type, object value)
        {
            if (type == typeof(long))
            {
                // Convert.ChangeType accepts any boxed convertible value, so a zero of another
                // numeric type also counts as default.
                value = Convert.ChangeType(value, typeof(long));
                return (long)value == default(long);
            }
            else
            {
                return value == null;
            }
        }

        private void WriteObjectTag(int tagtype)
        {
            _output.WriteVarInteger(tagtype);
        }

        private void WriteMemberTag(long number)
        {
            _output.WriteVarInteger(number);
        }

        /// <summary>
        /// Order matters: byte[] must be tested before IsArray, and string before IsClass, or both
        /// would fall into the generic array and object branches.
        /// </summary>
        private void WriteValue(Type declaredtype, object value)
        {
            if (declaredtype == typeof(byte[]))
            {
                WriteVarBinary((byte[])value);
            }
            else if (declaredtype == typeof(long))
            {
                value = Convert.ChangeType(value, typeof(long));
                _output.WriteVarInteger((long)value);
            }
            else if (declaredtype == typeof(string))
            {
                value = Convert.ChangeType(value, typeof(String));
                _output.WriteString((String)value);
            }
            else if (declaredtype.IsArray)
            {
                // Elements go through SerializeObject, so each element carries its own type tag;
                // an empty array writes only the terminator.
                SerializeArray(declaredtype.GetElementType(), (IEnumerable)value);
            }
            else if (declaredtype.IsClass)
            {
                SerializeObject(value);
            }
            else
            {
                throw new ArgumentException("Error E2053-09: unsupported member type [" + declaredtype.FullName + "].");
            }
        }

        private void SerializeArray(Type elementtype, IEnumerable list)
        {
            // 0 terminate
            foreach (var o in list)
            {
                SerializeObject(o);
            }
            // The reader stops at type tag 0, which GetTypeTag never hands out.
            _output.WriteByte(0);
        }

        private void WriteVarBinary(byte[] value)
        {
            _output.WriteVarBuffer(value);
        }

        private void WriteObjectEnd()
        {
            // 0 is never assigned
            _output.WriteByte(0);
        }

        private object DeserializeObject(int typetag)
        {
            if (!_types.TryGetTypeByNumber(typetag, out Type runtimetype))
            {
                throw new SerializerException("E2053-11: tag " + typetag + " does not refer to a type.");
            }

            MemberMap map = GetMemberMap(runtimetype);
            // The type needs a public parameterless constructor for Activator.CreateInstance.
            object o = Activator.CreateInstance(runtimetype);

            while (true)
            {
                // loop until '0'
                int membertag = (int)Input.ReadVarInteger();
                if (membertag == 0)
                {
                    break;
                }

                // An unknown member number throws instead of being skipped, so a stream can only
                // be read by a type that declares every member number it contains.
                if (!map.Map.TryGetValue(membertag, out FieldOrPropertyMember member))
                {
                    throw new SerializerException("E2053-12: type [" + runtimetype.Name + "] invalid member tag " + membertag + ".");
                }

                // reading propagates the down the tree
                // reading object and array also leaves the next tag ready to read
                object value = ReadValue(member.Type);

                // After ReadValue returns, the nested object or array has consumed its own
                // terminator, so the next varint is this object's next member tag.
                member.SetValue(o, value);

                // loop around and read next member field
                // stop on terminal
                // we know return and/or terminal because reading propagates down the tree
            }

            return o;
        }

        private object ReadValue(Type declaredtype)
        {
            if (declaredtype == typeof(byte[]))
            {
                return Input.ReadVarBuffer();
            }
            else if (declaredtype == typeof(String))
            {
                return Input.ReadString();
            }
            else if (declaredtype == typeof(Int64))
            {
                return (long)Input.ReadVarInteger();
            }
            else if (declaredtype.IsArray)
            {
                return ReadArray(declaredtype.GetElementType());
            }
            else if (declaredtype.IsClass)
            {
                // Matches SerializeObject, which writes the nested object's type tag before its
                // members.
                int tag = (int)Input.ReadVarInteger();
                return DeserializeObject(tag);
            }
            else
            {
                throw new ArgumentException("Error E2053-13: unsupported member type [" + declaredtype.FullName + "].");
            }
        }

        private object ReadArray(Type elementtype)
        {
            var list = new List<object>();
            while (true)
            {
                int typetag = (int)Input.ReadVarInteger();
                if (typetag == 0)
                {
                    break;
                }
                var instance = DeserializeObject(typetag);
                list.Add(instance);
            }

            // Elements are collected as objects first because the count is known only after the 0
            // terminator; Array.SetValue throws InvalidCastException if a decoded element does not
            // fit the element type.
            var array = Array.CreateInstance(elementtype, list.Count);
            for (int i = 0; i < list.Count; i++)
            {
                array.SetValue(list[i], i);
            }
            return array;
        }

        private int GetTypeTag(Type type)
        {
            int tag = _types.GetNumericTypeIdentifier(type);
            // A tag below 1 is rejected because 0 marks the end of objects and arrays.
            if (tag < 1)
            {
                throw new ArgumentException("E2054-22: no serialization tag for [" + type + "].");
            }
            return tag;
        }

        private static MemberMap GetMemberMap(Type type)
        {
            lock (_membermaps)
            {
                if (!_membermaps.TryGetValue(type, out MemberMap map))
                {
                    map = new MemberMap(type);
                    _membermaps.Add(type, map);
                }
                return map;
            }
        }

        private class MemberMap
        {
            private readonly SortedList<int, FieldOrPropertyMember> _map;

            public IDictionary<int, FieldOrPropertyMember> Map { get { return _map; } }

            public MemberMap(Type type)
            {
                // sorted by identifier number
                _map = new SortedList<int, FieldOrPropertyMember>();
                foreach (var member in type.GetDataMembers())
                {
                    var el = member.Info.GetCustomAttribute<SerializationSyntaxAttribute>();
                    if (el == null)
                    {
                        throw new SerializerException("E2053-10: type [" + type.Name + "] member [" + member.Name + "] has no serialization syntax identifier.");
                    }
                    // SortedList.Add throws ArgumentException if two members share a number, and a
                    // member numbered 0 would be read back as the end-of-object marker.
                    _map.Add((int) el.Number, member);
                }
            }
        }
    }
}
