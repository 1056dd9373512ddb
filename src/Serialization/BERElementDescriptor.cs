/*
 * Attribute and per-member descriptors that convert one field or property to and from a
 * context-tagged BER element. AppendTo reads the member from the object and, unless the value is
 * null, adds the node built by ConstructNode to the parent; ParseFrom decodes such an element back
 * into a member value. Scalar descriptors wrap a universal node inside the context tag (explicit
 * tagging) and unwrap it on read. Collection and object descriptors hand nested objects to the
 * IBERSerializerContext for recursive serialization.
 */
using Common;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Serialization
{
    [System.AttributeUsage(System.AttributeTargets.Class | System.AttributeTargets.Property | System.AttributeTargets.Field)]
    public class BERSerializationAttribute : System.Attribute
    {
        public int Number { get; private set; }
        public bool IsContext { get; private set; }

        /// <summary>
        /// The only constructor always sets IsContext. The same number serves as the APPLICATION
        /// tag on classes and as the CONTEXT tag on members.
        /// </summary>
        public BERSerializationAttribute(int tag)
        {
            this.Number = tag;
            this.IsContext = true;
        }
    }
}

namespace Serialization.BER
{
    public abstract class BERElementDescriptor
    {
        public Tag Tag;

        public Common.FieldOrPropertyMember Member;

        /// <summary>
        /// Receives the context-tagged element matched to this member and returns the value to
        /// store in it.
        /// </summary>
        public abstract object ParseFrom(IBERSerializerContext s, BERNode e);

        public virtual void AppendTo(IBERSerializerContext s, BERNode c, object m)
        {
            // A null member value, or a null result from ConstructNode, leaves the element out
            // entirely.
            var value = Member.GetValue(m);
            if (value != null)
            {
                var v = ConstructNode(s, value);
                if (v != null) c.Nodes.Add(v);
            }
        }
        protected virtual BERNode ConstructNode(IBERSerializerContext s, object value)
        {
            throw new NotSupportedException();
        }

        protected BERNode ConstructWrapper(BERNode inner)
        {
            // Explicit tagging: the universal node becomes the only child under this member's
            // constructed context tag.
            var node = new BERNode(Tag);
            node.Nodes.Add(inner);
            return node;
        }

        protected BERNode RemoveWrapper(BERNode e)
        {
            // Exactly one child is required; for a primitive element, Nodes throws BERException
            // before these checks run.
            if (e.Nodes.Count == 0) throw new ArgumentException("inner BER node of a value element is empty.");
            if (e.Nodes.Count > 1) throw new ArgumentException("inner BER node of a value element contains more than one element.");
            return e.Nodes[0];
        }
    }

    abstract class BERValueElementDescriptor : BERElementDescriptor { }

    class BERStringElementDescriptor : BERValueElementDescriptor
    {
        protected override BERNode ConstructNode(IBERSerializerContext s, object value)
        {
            return ConstructWrapper(BERNode.CreateUTF8String((string)value));
        }

        public override object ParseFrom(IBERSerializerContext s, BERNode e)
        {
            e = RemoveWrapper(e);
            // Only the string descriptor checks the inner universal tag; the binary, long, date
            // and enum descriptors accept whatever single child they find.
            if (e.Tag != UniversalTags.UTF8String) throw new ArgumentException($"expected [UTF8String] tag, found [{e.Tag}].");
            return e.GetUTF8String();
        }
    }
    class BERBinaryElementDescriptor : BERValueElementDescriptor
    {
        protected override BERNode ConstructNode(IBERSerializerContext s, object value)
        {
            return ConstructWrapper(BERNode.CreateOctetString((byte[])value));
        }
        public override object ParseFrom(IBERSerializerContext s, BERNode e)
        {
            e = RemoveWrapper(e);
            return e.Value;
        }
    }
    class BERLongElementDescriptor : BERValueElementDescriptor
    {
        protected override BERNode ConstructNode(IBERSerializerContext s, object value)
        {
            // Unboxing to long requires the member value to be exactly Int64, which
            // CreateElementDescriptor ensures by choosing this descriptor only for Int64 members.
            return ConstructWrapper(BERNode.CreateSignedInteger((long)value));
        }

        public override object ParseFrom(IBERSerializerContext s, BERNode e)
        {
            e = RemoveWrapper(e);
            return e.GetInt64();
        }
    }
    class BERDateTimeElementDescriptor : BERValueElementDescriptor
    {
        protected override BERNode ConstructNode(IBERSerializerContext s, object value)
        {
            var dt = (DateTime)value;
            // Default and MaxValue are treated as no value and are not written. Other values go
            // out as UTCTime, so only the last two digits of the year are kept.
            if (dt == default(DateTime) || dt == DateTime.MaxValue) return null;
            return ConstructWrapper(BERNode.CreateUTCTime(dt));
        }
        public override object ParseFrom(IBERSerializerContext s, BERNode e)
        {
            e = RemoveWrapper(e);
            return e.GetUTCTime();
        }
    }

    class BERCollectionElementDescriptor : BERElementDescriptor
    {
        protected override BERNode ConstructNode(IBERSerializerContext s, object value)
        {
            // No wrapper node is used: each item, serialized by the context, becomes a direct
            // child of the member's context tag.
            var node = new BERNode(Tag);
            foreach (var member in (IEnumerable)value)
            {
                node.Nodes.Add(s.SerializeToNode(member));
            }
            return node;
        }
        /// <summary>
        /// Items are decoded first, then stored either in an array of the member's element type or
        /// in a new instance of an IList type. Other enumerable types are still written, but throw
        /// NotSupportedException on read.
        /// </summary>
        public override object ParseFrom(IBERSerializerContext s, BERNode c)
        {
            object value;

            var buf = new List<object>();
            foreach (var node in c.Nodes)
            {
                buf.Add(s.DeserializeFromNode(node));
            }

            var mtype = Member.Type;
            if (mtype.IsArray) value = ConstructArray(mtype, buf);
            else if (typeof(IList).IsAssignableFrom(mtype))
            {
                // Activator.CreateInstance needs a public parameterless constructor, so a member
                // typed as an interface cannot be created here.
                var ilist = (IList)Activator.CreateInstance(mtype);
                foreach (var v in buf) ilist.Add(v);
                value = ilist;
            }
            else throw new NotSupportedException($"Error E2043-03: collection type [{mtype.FullName}] is not supported.");
            return value;
        }
        private object ConstructArray(Type mtype, IList<object> list)
        {
            var elementtype = mtype.GetElementType();
            var array = Array.CreateInstance(elementtype, list.Count);
            // SetValue throws if a decoded item does not fit the array's element type.
            for (int i = 0; i < list.Count; i++) array.SetValue(list[i], i);
            return array;
        }
    }

    class BERObjectElementDescriptor : BERElementDescriptor
    {
        protected override BERNode ConstructNode(IBERSerializerContext s, object value)
        {
            var node = new BERNode(Tag);
            // The single child is the nested object's own APPLICATION-tagged node, produced by the
            // context.
            node.Nodes.Add(s.SerializeToNode(value));
            return node;
        }
        public override object ParseFrom(IBERSerializerContext s, BERNode c)
        {
            if (!(c.Nodes.Count == 1)) throw new ArgumentException("expected one node for object element.");
            return s.DeserializeFromNode(c.Nodes[0]);
        }
    }
    class BEREnumElementDescriptor : BERValueElementDescriptor
    {
        protected override BERNode ConstructNode(IBERSerializerContext s, object value)
        {
            // The (int) unboxing expects an enum whose underlying type is int. The value is stored
            // as a signed INTEGER and read back with GetInt32 and Enum.ToObject.
            return ConstructWrapper(BERNode.CreateSignedInteger((int)value));
        }
        public override object ParseFrom(IBERSerializerContext s, BERNode c)
        {
            c = RemoveWrapper(c);
            return Enum.ToObject(Member.Type, c.GetInt32());
        }
    }
}
