/*
 * Process-wide cache of serialization descriptors, reached through the singleton Instance. Each
 * type is looked up once into a TypeEntry that reads its identifier attributes. Descriptors are
 * built lazily from that entry: one default descriptor from the top-level attribute, and one per
 * realm attribute. When a type with a top-level attribute is first seen, its default descriptor is
 * built at once and its syntax id registered, so lookup by id only finds types that were already
 * requested by type.
 */
using QUASADEX.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using QUASADEX.RuntimeTypes;
using QUASADEX.Exceptions;
using System.Diagnostics;
using Common;

namespace QUASADEX.Serialization.Binary
{
    public class SerializationCache
    {
        public static SerializationCache Instance => _instance;

        /// <summary>
        /// Keyed by type; entries are added once and never removed.
        /// </summary>
        private readonly Dictionary<Type, TypeEntry> _map = new Dictionary<Type, TypeEntry>();
        /// <summary>
        /// Each syntax id maps to one type; a second type claiming the same id is rejected in
        /// GetTypeEntry.
        /// </summary>
        private readonly Dictionary<Attributes.SyntaxIdentifier, SerializationDescriptor> _idmap = new Dictionary<Attributes.SyntaxIdentifier, SerializationDescriptor>();
        private readonly Dictionary<Guid, SerializationDescriptor> _guidmap = new Dictionary<Guid, SerializationDescriptor>();

        static private SerializationCache _instance = new SerializationCache();

        /// <summary>
        /// Holds the attribute for one realm and builds that realm's descriptor on first access of
        /// Descriptor, so the member scan waits until the realm is used.
        /// </summary>
        private class RealmDescriptor
        {
            private readonly System.Lazy<SerializationDescriptor> _descriptor;
            public SerializationDescriptor Descriptor => _descriptor.Value;

            public readonly Type Type;
            public ISerializationIdentifierAttribute Attribute { get; }

            public RealmDescriptor(Type type, ISerializationIdentifierAttribute attribute)
            {
                Attribute = attribute;
                Type = type;
                _descriptor = new System.Lazy<SerializationDescriptor>(ValidateDescriptor);
            }

            private SerializationDescriptor ValidateDescriptor()
            {
                return new SerializationDescriptor(Type, Attribute);
            }
        }

        private class TypeEntry
        {
            private readonly System.Lazy<SerializationDescriptor> _defaultdescriptor;

            public SerializationDescriptor DefaultDescriptor => _defaultdescriptor.Value;

            public readonly System.Collections.Generic.Dictionary<string, RealmDescriptor> Map = new Dictionary<string, RealmDescriptor>();
            public readonly Type Type;
            public ISerializationIdentifierAttribute Top { get; }
            public SerializationCache Parent { get; }

            public TypeEntry(SerializationCache parent, Type type)
            {
                Type = type;
                Parent = parent;
                _defaultdescriptor = new System.Lazy<SerializationDescriptor>(ValidateDefaultDescriptor);
                // Only attributes declared on the type itself are read, since inherit is false. A
                // top-level attribute sets Top, and a later one replaces an earlier one. Other
                // non-Guid attributes are stored by realm, so two with the same realm leave only
                // the last. Guid attributes are ignored here.
                foreach (var a in type.GetCustomAttributes(false).OfType<ISerializationIdentifierAttribute>())
                {
                    if (a.IsTopLevel)
                    {
                        Top = a;
                    }
                    else if (!a.IsGuid)
                    {
                        Map[a.Realm] = new RealmDescriptor(type, a);
                    }
                }
            }

            private SerializationDescriptor ValidateDefaultDescriptor()
            {
                // Null when the type has no top-level attribute, in which case GetDescriptor(null)
                // returns null.
                return Top != null ? new SerializationDescriptor(Type, Top) : null;
            }

            /// <summary>
            /// A null realm selects the default descriptor; a realm with no attribute on the type
            /// is reported and yields null rather than throwing.
            /// </summary>
            public SerializationDescriptor GetDescriptor(string realm)
            {
                RealmDescriptor realmdescr;

                if (realm == null)
                {
                    return DefaultDescriptor;
                }
                else if (Map.TryGetValue(realm, out realmdescr))
                {
                    return realmdescr.Descriptor;
                }
                else
                {
                    Parent.ReportFaultyType(realm, Type);
                    return null;
                }
            }
        }

        public bool PopulateTypesInConstructor = false;

        private SerializationCache()
        {
            if (PopulateTypesInConstructor)
            {
                var sw = new System.Diagnostics.Stopwatch();
                sw.Start();

                foreach (var type in Common.PartialTypeResolver.GetAllTypes().Where(t => t.IsClass && !t.IsAbstract).Where(t => t.GetCustomAttributes<QUASADEX.Attributes.SerializationSyntaxAttribute>(false).Any(x => x.ID != Attributes.SyntaxIdentifier.Context)))
                {
                    try
                    {
                        GetDescriptor(null, type);
                    }
                    catch (System.Exception ex)
                    {
                        Common.Log.Warning("W2077-19: invalid serialization of [{0}]:\n{1}", type.Name, ex.ToSummaryString());
                    }
                }
            }
        }

        /// <summary>
        /// Calls to this method are omitted from builds that do not define VERBOSE.
        /// </summary>
        [Conditional("VERBOSE")]
        private void Warning(string message)
        {
            Common.Log.Warning("{0}", message);
        }

        static private readonly HashSet<Type> _faultypes = new HashSet<Type>();

        /// <summary>
        /// Returns null for an id whose type has not yet passed through GetDescriptor(realm, type).
        /// </summary>
        public SerializationDescriptor GetDescriptor(Attributes.SyntaxIdentifier id)
        {
            lock (_map)
            {
                SerializationDescriptor descr;
                _idmap.TryGetValue(id, out descr);
                return descr;
            }
        }

        private TypeEntry GetTypeEntry(Type type)
        {
            TypeEntry te;
            // Locks _map, which GetDescriptor(id) also locks to read _idmap.
            lock (_map)
            {
                if (!_map.TryGetValue(type, out te))
                {
                    te = new TypeEntry(this, type);
                    _map.Add(type, te);

                    SerializationDescriptor prior;
                    // Reading DefaultDescriptor here forces the descriptor, including its member
                    // scan, to be built while the lock is held.
                    if (te.Top != null)
                    {
                        var d = te.DefaultDescriptor;
                        if (d != null)
                        {
                            // Example: if types A and B both carry a top-level attribute with the
                            // same id, whichever is looked up second throws here.
                            if (_idmap.TryGetValue(d.ID, out prior))
                            {
                                throw new System.InvalidOperationException("E2077-20: attempt to register serialization identifier [" + d.ID + "] duplicate, conflicting types:\n-- [" + prior.ContainerType.FullName + "]\n-- [" + type.FullName + "].");
                            }
                            _idmap.Add(d.ID, d);
                        }
                    }
                }
            }
            return te;
        }

        /// <summary>
        /// The type entry is created under the lock, but the realm descriptor is resolved after the
        /// lock is released; its Lazy wrapper guards that construction.
        /// </summary>
        public SerializationDescriptor GetDescriptor(string realm, Type type)
        {
            TypeEntry te = GetTypeEntry(type);
            var ret = te.GetDescriptor(realm);
            return ret;
        }

        private void ReportFaultyType(string realm, Type type)
        {
            if (_faultypes.Add(type))
            {
            }
        }
    }
}
