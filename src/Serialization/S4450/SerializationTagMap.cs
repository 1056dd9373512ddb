/*
 * Builds a two-way mapping for one type-set: between serializable types and integer type tags, and
 * between each type's writable members and member tags. The constructor checks the type-set, then
 * ValidateMap reads the TypeSetSerializationAttribute tag ranges, checks that they do not overlap,
 * and numbers each contained type-set's declared types consecutively from its range start. Later,
 * GetDescriptor looks descriptors up by Type or by tag, and the version properties expose the
 * numbers from the attribute that targets the type-set itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Serialization.S4450.Exceptions;

namespace Serialization.S4450
{
    public class SerializationTagMap
    {
        /// <summary>
        /// TypeSet is assigned first, so a null argument throws ArgumentNullException before any
        /// attribute reflection runs in ValidateMap.
        /// </summary>
        public SerializationTagMap(Common.ITypeSet typeset)
        {
            TypeSet = ValidateTypeSet(typeset);
            Map = ValidateMap(TypeSet);
        }
        /// <summary>
        /// Both versions are 0 when no attribute targets the root type-set, so HasVersion is false
        /// in that case.
        /// </summary>
        public bool                         HasVersion => (0 < VersionMajor) || (0 < VersionMinor);
        private TypeSetMap                  Map { get; }
        public Common.ITypeSet              TypeSet { get; }
        public int                          VersionMajor => Map.VersionMajor;
        public int                          VersionMinor => Map.VersionMinor;
        /// <summary>
        /// Writes one line per type in ascending type-tag order; with includemembers set, each
        /// type's member lines follow in the element dictionary's enumeration order.
        /// </summary>
        public string                       ToDebugString(bool includemembers = false)
        {
            StringBuilder sb = new System.Text.StringBuilder();
            foreach(var v in Map.TagMap.OrderBy(e => e.Key))
            {
                TagMap.Descriptor d = v.Value;

                sb.AppendFormat("O [{0,5}] {1,-30}", d.Tag, d.ContainerType.Name);
                sb.AppendLine();

                if(includemembers)
                {
                    foreach(var w in d.Elements)
                    {
                        sb.AppendFormat("  -{0,5}) · {1,-30}", w.Tag, w.Member.Name);
                        sb.AppendLine();
                    }
                }
            }

            return sb.ToString();
        }
        private Common.ITypeSet             ValidateTypeSet(Common.ITypeSet typeset) => typeset ?? throw new ArgumentNullException(nameof(typeset));
        /// <summary>
        /// Runs in two passes: first it collects a starting tag for each type-set and checks that
        /// the ranges do not overlap, then it assigns tags to the declared types of every type-set.
        /// </summary>
        private static TypeSetMap           ValidateMap(Common.ITypeSet typeset)
        {
            TypeSetMap                      map = new TypeSetMap();
            Dictionary<Type, int>           sets = new Dictionary<Type, int>();
            Common.TypeSetSerializationAttribute tsattr = null;

            // An attribute with no TypeSetType targets the root type-set and supplies the version;
            // listing the same target twice throws, so at most one version attribute is used.
            foreach(Common.TypeSetSerializationAttribute a in typeset.GetType().GetCustomAttributes<Common.TypeSetSerializationAttribute>())
            {
                Type                        settype;

                if(null == a.TypeSetType)
                {
                    settype = typeset.GetType();
                    tsattr = a;
                }
                else
                {
                    settype = a.TypeSetType;
                }

                if(sets.ContainsKey(settype))
                {
                    throw new ArgumentException("E5186-03: type-set serialization for [" + settype + "] was already specified.");
                }

                sets.Add(settype, a.TagRangeBegin);
            }

            // If no attribute targets the root type-set, its range starts at tag 1.
            if(!sets.ContainsKey(typeset.GetType()))
            {
                sets.Add(typeset.GetType(), 1);
            }

            // tagstart is the first tag after the previous range. For example, a range starting at
            // 1 with 3 declared types moves tagstart to 4, so a following range that starts at 3
            // throws. The count includes value and abstract types that are skipped later, so those
            // types keep their slots in the range.
            int                             tagstart = 1;

            foreach(var ts in sets.OrderBy(r => r.Value))
            {
                if(ts.Value < tagstart)
                {
                    throw new ArgumentException("E5186-03: type-set [" + ts.Key + "] tag assignment invalid.");
                }

                // Activator.CreateInstance requires each listed type-set type to have a public
                // parameterless constructor.
                Common.ITypeSet             v = (Common.ITypeSet)Activator.CreateInstance(ts.Key);

                tagstart = ts.Value + Common.CompositeTypeSetHelper.GetDeclaredTypes(v).Count();
            }

            map.VersionMajor = tsattr?.VersionMajor ?? 0;
            map.VersionMinor = tsattr?.VersionMinor ?? 0;

            // Every type-set returned for the composite must have a range from the first pass;
            // otherwise an exception is thrown.
            foreach(Common.ITypeSet s in Common.CompositeTypeSetHelper.GetAllTypeSets(typeset))
            {
                if(!sets.TryGetValue(s.GetType(), out int tag))
                {
                    throw new ArgumentException("E5186-03: type-set serialization subset [" + s + "] range not assigned.");
                }

                foreach(Type t in Common.CompositeTypeSetHelper.GetDeclaredTypes(s))
                {
                    // The same type declared in two type-sets is rejected, so each Type and each
                    // tag maps to exactly one descriptor.
                    if(map.TypeMap.ContainsKey(t))
                    {
                        throw new ArgumentException("E5186-03: type-set type [" + t + "] was already included.");
                    }

                    // Skipped value and abstract types consume no tag, so the next included type
                    // takes the same number.
                    if(t.IsValueType)
                    {
                        Common.Log.Warning("W5186-66: type [" + t + "] in type-set [" + s + "] is a value-type and should not appear in a serialization type-set.", Array.Empty<object>());
                        continue;
                    }

                    if(t.IsAbstract)
                    {
                        Common.Log.Warning("W5187-03: type [" + t + "] in type-set [" + s + "] is abstract and should not appear in a serialization type-set.", Array.Empty<object>());
                        continue;
                    }

                    // The same Descriptor is stored under its Type and under its tag, and both
                    // lookups share it.
                    TagMap.Descriptor             desc = new TagMap.Descriptor(t, CreateElementMap(t), tag);

                    map.TypeMap.Add(t, desc);
                    map.TagMap.Add(tag, desc);
                    tag++;
                }
            }

            return map;
        }
        /// <summary>
        /// The lookup uses the exact Type key, so a type derived from a mapped type throws
        /// InvalidTypeException unless it is mapped itself.
        /// </summary>
        public TagMap.Descriptor GetDescriptor(Type containertype)
        {
            if(!Map.TypeMap.TryGetValue(containertype, out TagMap.Descriptor desc))
            {
                throw new InvalidTypeException("E5186-04: type [" + containertype.Name + "] is not part of type-set [" + TypeSet + "].");
            }

            return desc;
        }
        public TagMap.Descriptor GetDescriptor(int tag)
        {
            if(!Map.TagMap.TryGetValue(tag, out TagMap.Descriptor desc))
            {
                throw new InvalidTagException("E4450-20: tag " + tag + " was not found in type-set [" + TypeSet + "].");
            }

            return desc;
        }
        /// <summary>
        /// Member tags restart at 1 for each type and follow declaration order among writable
        /// members that do not carry NonSerialized. For example, members A, B (NonSerialized) and C
        /// get tags 1 and 2, and C takes tag 2. Reordering or inserting members therefore changes
        /// the tags.
        /// </summary>
        private static Dictionary<int, TagMap.Element> CreateElementMap(Type stype)
        {
            int                             tag = 0;
            Dictionary<int, TagMap.Element> map = new Dictionary<int, TagMap.Element>();

            foreach(Common.FieldOrPropertyMember f in Common.TypeExtensions.GetDataMembersInDeclaredOrder(stype).Where(f => !f.IsReadOnly))
            {
                if(f.Info.GetCustomAttribute<NonSerializedAttribute>() != null)
                {
                    continue;
                }

                int                         t = ++tag;

                map.Add(t, new TagMap.Element(f, t));
            }

            return map;
        }

        /// <summary>
        /// Holds the results of ValidateMap: the two dictionaries indexing the same descriptors,
        /// and the version copied from the root attribute.
        /// </summary>
        private class TypeSetMap
        {
            public int VersionMajor;
            public int VersionMinor;

            public Dictionary<Type, TagMap.Descriptor> TypeMap { get; } = new Dictionary<Type, TagMap.Descriptor>();
            public Dictionary<int, TagMap.Descriptor> TagMap { get; } = new Dictionary<int, TagMap.Descriptor>();
        }
    }
}
