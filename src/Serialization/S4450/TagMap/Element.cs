/*
 * Represents one serializable member and its tag, and provides the delegates that write and read
 * the member's value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Serialization.S4450.TagMap
{
    public delegate object ElementRead(SerializationContext context, Element element);
    public delegate void ElementWrite(SerializationContext context, Element element, object value);

    public class Element
    {
        private readonly Lazy<ElementWrite> _write;
        private readonly Lazy<ElementRead>  _read;
        /// <summary>
        /// The write and read delegates come from S4450SerializerBase only when Write or Read is
        /// first used, and the result is then cached. Building element maps therefore resolves no
        /// serializers, and a failing lookup surfaces on first use.
        /// </summary>
        public                          Element(Common.FieldOrPropertyMember member, int tag)
        {
            Tag = tag;
            Member = member;
            _write = new Lazy<ElementWrite>(() => S4450SerializerBase.GetElementWriter(this));
            _read = new Lazy<ElementRead>(() => S4450SerializerBase.GetElementReader(this));
        }
        public int                      Tag { get; }

        public Common.FieldOrPropertyMember Member { get; }
        public string                   Name => Member.Name;
        public ElementWrite             Write => _write.Value;
        public ElementRead              Read => _read.Value;

        /// <summary>
        /// Every element reports itself as optional, whatever attributes its member carries.
        /// </summary>
        public bool                     Optional => true;

        /// <summary>
        /// Returns T for a List&lt;T&gt; member by comparing the generic definition's FullName; for
        /// example, List&lt;string&gt; yields string. Arrays and any other types throw
        /// InvalidOperationException.
        /// </summary>
        public Type                     GetElementType()
        {
            Type                        ftype;

            if(Member.Type.IsGenericType && Member.Type.GetGenericTypeDefinition()?.FullName == typeof(List<>).FullName)
            {
                ftype = Member.Type.GenericTypeArguments.First();
            }
            else
            {
                throw new InvalidOperationException("E4451-04: not a suitable collection.");
            }

            return ftype;
        }
        public override string          ToString() => "Element(" + Member.Name + ")";
    }
}
