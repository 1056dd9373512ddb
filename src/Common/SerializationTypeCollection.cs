using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using QUASADEX.Attributes;

namespace Common
{
    /// <summary>
    /// The types a serializer may read and write, each known by a string identifier (its full
    /// name; its short name is accepted too) and, when it has one, a number: the ID of its
    /// top-level [SerializationSyntax] attribute, or one given with AddTypeIdentifier.
    /// </summary>
    public class SerializationTypeCollection : TypeCollection
    {
        private static readonly ConcurrentDictionary<Type, SerializationTypeCollection> _loaded = new ConcurrentDictionary<Type, SerializationTypeCollection>();

        private readonly object _lock = new object();

        private readonly Dictionary<int, Type> _bynumber = new Dictionary<int, Type>();

        private readonly Dictionary<Type, int> _numbers = new Dictionary<Type, int>();

        private bool _frozen;

        public SerializationTypeCollection(IEnumerable<Type> types)
            : base(types)
        {
            foreach (var type in Types)
            {
                var syntax = type.GetCustomAttributes<SerializationSyntaxAttribute>(false).FirstOrDefault(a => a.IsTopLevel);
                if (syntax != null)
                {
                    AddTypeIdentifier(type, (int)syntax.ID);
                }
            }
        }

        public SerializationTypeCollection(ITypeSet typeset)
            : this(typeset.GetTypes())
        {
            TypeSetIdentifier = typeset.GetType().FullName;
        }

        /// <summary>
        /// Names the type set the collection was made from, so a reader can load it again with
        /// <see cref="LoadTypeSet(string)"/>; null for a plain list of types.
        /// </summary>
        public string TypeSetIdentifier { get; }

        /// <summary>
        /// The realm whose serialization descriptors apply; null for the top-level ones.
        /// </summary>
        public string Realm { get; set; }

        public static SerializationTypeCollection MakeTypeCollection(IEnumerable<Type> types)
        {
            return types as SerializationTypeCollection ?? new SerializationTypeCollection(types ?? Type.EmptyTypes);
        }

        /// <summary>
        /// The collection of a type set class, made once per process.
        /// </summary>
        public static SerializationTypeCollection LoadTypeSet(Type typesettype)
        {
            return _loaded.GetOrAdd(typesettype, t => new SerializationTypeCollection((ITypeSet)Activator.CreateInstance(t)));
        }

        /// <exception cref="TypeLoadException">When no type set has this identifier.</exception>
        public static SerializationTypeCollection LoadTypeSet(string typesetidentifier)
        {
            return LoadTypeSet(PartialTypeResolver.Resolve(typesetidentifier));
        }

        /// <summary>
        /// Gives the type this number in place of any it had.
        /// </summary>
        /// <exception cref="ArgumentException">When another type has the number.</exception>
        /// <exception cref="InvalidOperationException">When the collection is frozen.</exception>
        public void AddTypeIdentifier(Type type, int number)
        {
            lock (_lock)
            {
                if (_frozen)
                {
                    throw new InvalidOperationException("E2141-07: [" + this + "] is frozen; no identifier can be added.");
                }

                if (_bynumber.TryGetValue(number, out var other) && other != type)
                {
                    throw new ArgumentException("E2141-05: serialization number " + number + " of [" + type.FullName + "] is taken by [" + other.FullName + "].");
                }

                if (_numbers.TryGetValue(type, out var old))
                {
                    _bynumber.Remove(old);
                }

                _numbers[type] = number;
                _bynumber[number] = type;
            }
        }

        /// <summary>
        /// After this, AddTypeIdentifier throws.
        /// </summary>
        public void Freeze()
        {
            lock (_lock)
            {
                _frozen = true;
            }
        }

        public bool TryGetTypeByNumber(int number, out Type type)
        {
            lock (_lock)
            {
                return _bynumber.TryGetValue(number, out type);
            }
        }

        /// <exception cref="ArgumentException">When the type has no number.</exception>
        public int GetNumericTypeIdentifier(Type type)
        {
            lock (_lock)
            {
                if (!_numbers.TryGetValue(type, out var number))
                {
                    throw new ArgumentException("E2141-06: type [" + type.FullName + "] has no serialization number in [" + this + "].");
                }

                return number;
            }
        }

        public string GetID(Type type)
        {
            return type.FullName;
        }

        public bool TryGetTypeByString(string id, out Type type)
        {
            type = Types.FirstOrDefault(t => t.FullName == id) ?? Types.FirstOrDefault(t => t.Name == id);
            return type != null;
        }

        public override string ToString()
        {
            return TypeSetIdentifier ?? base.ToString();
        }
    }
}
