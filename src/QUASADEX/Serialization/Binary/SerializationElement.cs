/*
 * Abstracts reading and writing one serialized member of an object, so the reader and writer
 * handle fields and properties the same way, with Index holding the element's tag. The field
 * variant forwards to reflection on its FieldInfo.
 */
using System.Reflection;
using QUASADEX.RuntimeTypes;
using QUASADEX.Serialization.Binary.Values;
using System;

namespace QUASADEX.Serialization.Binary
{
    public abstract class SerializationElement
    {
        public abstract Type ElementType { get; }
        /// <summary>
        /// Set by SerializationDescriptor from the member's tag number after construction.
        /// </summary>
        public long Index { get; set; }
        public MemberInfo Member { get; private set; }

        protected SerializationElement(MemberInfo member)
        {
            Member = member;
        }

        public abstract object GetValue(object o);
        public abstract void SetValue(object o, object value);
    }

    class FieldSerializationElement : SerializationElement
    {
        public FieldInfo Field { get; private set; }
        public override Type ElementType => Field.FieldType;

        public FieldSerializationElement(FieldInfo info) : base(info)
        {
            Field = info;
        }
        public override object GetValue(object o)
        {
            return Field.GetValue(o);
        }
        public override void SetValue(object o, object value)
        {
            Field.SetValue(o, value);
        }
    }
}
