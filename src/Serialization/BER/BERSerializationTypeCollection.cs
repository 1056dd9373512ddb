/*
 * Builds the BER mapping for a set of serializable types. Each concrete class gets an APPLICATION
 * tag from its BERSerializationAttribute, and each of its data members gets a CONTEXT tag and an
 * element descriptor chosen by the member's type. The two dictionaries let serialization go from
 * an object's type to its descriptor, and let deserialization go from a decoded tag back to the
 * type. All registration happens in the constructor, so missing or duplicate tags fail there.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Common;

namespace Serialization.BER
{
    // This class has the ability to translate between BER tags and the members of the TypeSet
    public class BERSerializationTypeCollection : TypeCollection
    {
        /// <summary>
        /// Null when the collection is built straight from a type list; it appears only in error
        /// messages.
        /// </summary>
        readonly ITypeSet _typeset; // The original typeset

        readonly Dictionary<Tag, BERTypeDescriptor> _tagmap = new Dictionary<Tag, BERTypeDescriptor>();
        readonly Dictionary<Type, BERTypeDescriptor> _typemap = new Dictionary<Type, BERTypeDescriptor>();

        public BERSerializationTypeCollection(IEnumerable<Type> types) : base(types)
        {
            // Abstract classes, interfaces and structs are skipped, so only concrete classes can
            // be looked up.
            foreach (var type in this.Where(t => t.IsClass && !t.IsAbstract))
            {
                RegisterType(type);
            }
        }
        public BERSerializationTypeCollection(ITypeSet typeset) : this(typeset.GetTypes())
        {
            _typeset = typeset;
        }

        public BERTypeDescriptor GetDescriptor(Type type)
        {
            if (!_typemap.TryGetValue(type, out var result)) throw new ArgumentException("E2063-12: type [" + type.Name + "] was not supported by BER type set [" + _typeset + "].");

            return result;
        }
        public BERTypeDescriptor GetDescriptor(Tag tag)
        {
            if (!_tagmap.TryGetValue(tag, out var result)) throw new ArgumentException("E2063-11: BER tag [" + tag + "] is not mapped to a member of [" + _typeset + "].");


            return result;
        }
        // PRIVATE ///////////////////////////////////////////////////////////////////


        void RegisterType(Type type)
        {
			var d = new BERTypeDescriptor();
			d.Type = type;
			// The class tag is always APPLICATION and constructed. The Add calls below throw
			// ArgumentException when two classes share an attribute number.
			d.Tag = TagFromAttribute(type);

            // register tag and type maps
            _tagmap.Add(d.Tag, d);
            _typemap.Add(type, d);

            // Every data member needs a context-tag attribute, otherwise descriptor creation
            // throws. Elements are then ordered by tag number, and the stable sort keeps
            // GetDataMembers order among equal numbers.
            var elements = type.GetDataMembers().Select(m => CreateElementDescriptor(m));

            // sorted by tag number
            d.Elements.AddRange(elements.OrderBy(m => m.Tag.Number));
        }

        BERElementDescriptor CreateElementDescriptor(FieldOrPropertyMember member)
        {
            var tag = TagFromAttribute(member.Info);
            var mtype = member.Type;
            BERElementDescriptor e;
            // Order matters: string and byte[] are themselves IEnumerable, and string is a class,
            // so both must be tested before the collection and object cases. Among integer types
            // only Int64 is handled; an int or bool member reaches the final throw.
            if (mtype == typeof(string)) e = new BERStringElementDescriptor();
            else if (mtype == typeof(byte[])) e = new BERBinaryElementDescriptor();
            else if (mtype == typeof(Int64)) e = new BERLongElementDescriptor();
            else if (mtype == typeof(DateTime)) e = new BERDateTimeElementDescriptor();
            else if (typeof(IEnumerable).IsAssignableFrom(mtype)) e = new BERCollectionElementDescriptor();
            else if (mtype.IsClass) e = new BERObjectElementDescriptor();
            else if (mtype.IsEnum) e = new BEREnumElementDescriptor();
            else throw new NotSupportedException();
            e.Tag = tag;
            e.Member = member;
            return e;
        }

        Tag TagFromAttribute(Type type)
        {
            var tagattribute = type.GetCustomAttribute<BERSerializationAttribute>()
                ?? throw new Exception("E2197-24: missing BER tag for [" + type.Name + "].");

            // The attribute's IsContext flag is not consulted for types.
            Tag t = new Tag(TagClass.APPLICATION, true, tagattribute.Number);
            return t;
        }
        Tag TagFromAttribute(MemberInfo member)
        {
            Type owner = member.DeclaringType;
            // Members need the attribute with IsContext set. The resulting tag is always
            // constructed, because element descriptors place their content inside it.
            var tagattribute = member.GetCustomAttribute<BERSerializationAttribute>();
            if (tagattribute == null) throw new Exception("E2197-25: missing BER tag for member [" + owner.Name + "." + member.Name + "].");
            else if (!tagattribute.IsContext) throw new Exception("expected context tag for member [" + owner.Name + "." + member.Name + "].");
            return new Tag(TagClass.CONTEXT, true, tagattribute.Number);
        }
    }
}
