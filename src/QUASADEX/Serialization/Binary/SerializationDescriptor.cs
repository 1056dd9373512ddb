/*
 * Describes how one type is serialized. It takes its syntax id and Guid from the identifying
 * attribute, and wraps each public field and property tagged with a context
 * SerializationSyntaxAttribute as a SerializationElement keyed by its tag number. Elements
 * enumerates tags in ascending order, which is the order the writer emits them, while
 * TryGetElement gives the reader direct lookup by tag. Construction validates the tags and throws
 * on misuse.
 */
using System.Collections.Generic;
using System.Reflection;

using QUASADEX.Attributes;
using Common;

namespace QUASADEX.Serialization.Binary
{
    public class SerializationDescriptor
    {
        private readonly List<SerializationElement> _elements;
        /// <summary>
        /// A SortedList, so Elements yields tags in ascending order whatever the declaration order:
        /// members tagged 3, 1, 2 come out as 1, 2, 3.
        /// </summary>
        private readonly SortedList<long, SerializationElement> _map;
        private readonly SyntaxIdentifier _id;
        private readonly System.Guid _typeguid;
        public System.Type ContainerType { get; }

        public SyntaxIdentifier ID => _id;

        public System.Guid TypeGuid => _typeguid;

        public IEnumerable<SerializationElement> Elements => _map.Values;

        public SerializationDescriptor(System.Type type, Common.ISerializationIdentifierAttribute a)
        {
            ContainerType = type ?? throw new System.ArgumentNullException();
            // Only a SerializationSyntaxAttribute carries an id; any other identifier attribute
            // yields Unknown.
            _id = (a as SerializationSyntaxAttribute)?.ID ?? SyntaxIdentifier.Unknown;
            _typeguid = a.Guid;

            _elements = new List<SerializationElement>();
            _map = new SortedList<long, SerializationElement>();

            SerializationElement e;

            int untagged = 0;

            // GetMembers with no arguments returns only public members, so private tagged fields
            // are never seen.
            foreach (var m in type.GetMembers())
            {
                if (m.GetCustomAttribute<SerializationExcludeAttribute>() != null) continue;

                var seri = m.GetCustomAttribute<SerializationSyntaxAttribute>();

                if (seri != null)
                {
                    // The id and duplicate checks run before the member kind is tested, so a
                    // tagged method must pass them before it is skipped.
                    if (seri.ID != Attributes.SyntaxIdentifier.Context) throw new QUASADEX.Exceptions.SerializerException("E2301-24: context syntax identifier expected for member.");

                    if (_map.ContainsKey(seri.Number)) throw new QUASADEX.Exceptions.SerializerException("E2301-25: element tag " + seri.Number + " already used in [" + type.Name + "].");

                    if (m is System.Reflection.FieldInfo field)
                    {
                        e = new FieldSerializationElement(field);
                    }
                    else if (m is System.Reflection.PropertyInfo property)
                    {
                        e = new PropertySerializationElement(property);
                    }
                    else continue;

                    e.Index = seri.Number;

                    _elements.Add(e);
                    _map.Add(seri.Number, e);
                }
                else
                {
                    // Counts public instance fields and readable properties that carry no tag and
                    // no exclusion; they are reported below but not serialized.
                    if (IsPublicMember(m)) untagged++;
                }
            }

            if (Common.ClassTrace.IsTraceEnabled(GetType()))
            {
                Common.Log.Create(Common.LogSeverity.Debug).WithHeader("M2301-28: serializer syntax {0} type [{1}]:", (int)ID, type.Name).WithData(ToDebugString()).Submit();
            }

            if (untagged > 0)
            {
                Common.Log.Warning("E2164-02: type [" + type.Name + "] contains untagged elements.");
            }
        }

        public string ToDebugString()
        {
            var sb = new System.Text.StringBuilder();
            sb.Append("M2301-16: serialization descriptor for [" + ContainerType.Name + "]:");
            foreach (var elem in _elements)
            {
                sb.AppendLine();
                sb.AppendFormat("- {0,-20} {1,3} {2}", elem.Member.Name, elem.Index, elem.Member.MemberType);
            }
            return sb.ToString();
        }

        public bool TryGetElement(long tag, out SerializationElement e)
        {
            return _map.TryGetValue(tag, out e);
        }

        /// <summary>
        /// A property counts only through a public, non-static getter; members other than fields
        /// and properties never count.
        /// </summary>
        private bool IsPublicMember(System.Reflection.MemberInfo member)
        {
            if (member is System.Reflection.FieldInfo)
            {
                var f = (System.Reflection.FieldInfo)member;
                if (f.IsStatic) return false;
                return f.IsPublic;
            }
            else if (member is System.Reflection.PropertyInfo)
            {
                var p = (System.Reflection.PropertyInfo)member;
                var g = p.GetGetMethod();
                if (g == null || g.IsStatic) return false;
                return g.IsPublic;
            }

            return false;
        }
    }
}
