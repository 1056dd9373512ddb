/*
 * Maps between types and the string or numeric identifiers written in serialized data, using the
 * SerializationTypeCollection it is given as the only source except for byte arrays. BindToName
 * and BindToType form a round trip: byte[] is named by its full name "System.Byte[]", which
 * BindToType maps straight back without consulting TypeSet, and every other type goes through the
 * collection's ID and string lookup.
 */
using System;
using QUASADEX.Exceptions;
using System.Collections.Generic;

namespace QUASADEX.Serialization.Binary
{
    class CRSerializationBinder : PlatformSerializationBinder
    {
        private object _lockobj = new object();

        public Common.SerializationTypeCollection TypeSet { get; }

        public CRSerializationBinder(Common.SerializationTypeCollection types)
        {
            TypeSet = types;
        }

        public CRSerializationBinder(System.Collections.Generic.IEnumerable<Type> types)
            : this(Common.SerializationTypeCollection.MakeTypeCollection(types))
        {
        }

        public bool IsSerializable(Type type)
        {
            lock (_lockobj)
            {
                return TypeSet.Contains(type);
            }
        }

        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type;

            // Both spellings are accepted on read, though BindToName only produces the full name.
            if (typeName == "System.Byte[]" || typeName == "bytes")
            {
                type = typeof(Byte[]);
            }
            else if (!TypeSet.TryGetTypeByString(typeName, out type))
            {
                 throw new SerializerException("E2095-17: type identifier [" + typeName + "] was not found in the serialization type collection [" + TypeSet + "].");
            }
            return type;
        }

        public override void BindToName(Type type, out string aname, out string typekey)
        {
            // No assembly name is emitted, so the type key alone must identify the type.
            aname = null;
            if (type == typeof(Byte[]))
            {
                typekey = type.FullName;
            }
            else typekey = TypeSet.GetID(type);
        }

        public Type BindToType(QUASADEX.Attributes.SyntaxIdentifier syntaxid)
        {
            Type ret;
            // The enum value is used as the collection's numeric key.
            if (!TypeSet.TryGetTypeByNumber((int)syntaxid, out ret))
                throw new CRSerializationBinderException("E2020-04: CR syntax-identifier [" + syntaxid + "] was not supported by type-collection [" + TypeSet + "].");
            return ret;
        }

    }
}
