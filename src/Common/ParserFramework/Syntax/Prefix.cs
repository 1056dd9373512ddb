/*
 * A prefix is a token guard pairing a predicate type with an optional token value. A token matches
 * when its type is assignable to the predicate and, if a value is set, the token itself matches
 * that value. The tag built from type name and value is its identity for equality. It also keeps a
 * path of productions, with rules added at the front by WithRule.
 */
namespace Common.ParserFramework.Syntax
{
    using Abstract;
    using Common.Tokens;
    using Parsing;
    using Syntax.Definitions;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    /// <summary>
    /// Repräsentation eines Wächters
	/// </summary>
    abstract class Prefix : IPrefix, IPrefixInfo
	{
        /// <summary>
        /// Identity string: PrefixEqualityComparer treats prefixes with equal tags as equal.
        /// </summary>
        readonly string _tag;
        readonly Syntax.Productions.Elementary _element;
        readonly string _tokenvalue;
        readonly Type _predicate;
        /// <summary>
        /// WithRule inserts at index 0, so the first entry is the last rule added and an elementary
        /// origin given to a constructor stays at the end.
        /// </summary>
        readonly List<Production> _path = new List<Production>();

        public Type Predicate { get { return _predicate; } }
        
        public virtual TypeCollection PredicateTypes { get { return new TypeCollection(new System.Type[] { Predicate }); } }
        
        public string Value { get { return _tokenvalue; } }
        public string Tag { get { return _tag; } }

        public IEnumerable<Production> Path { get { return _path; } }
        /// <summary>
        /// Second entry of the path, or null when the path has fewer than two entries.
        /// </summary>
        public Production OriginParent
        {
            get
            {
                return _path.Skip(1).FirstOrDefault();
            }
        }
        /// <summary>
        /// Throws InvalidOperationException on an empty path, which is the state after the
        /// constructors that take no origin.
        /// </summary>
        public Production Origin { get { return _path.First(); } }
        public Syntax.Productions.Elementary Element { get { return _element; } }
        
        protected Prefix() { }

        protected Prefix(Production origin)
        {
            // Null when the origin is not an Elementary; the origin still becomes the first path
            // entry.
            _element = origin as Syntax.Productions.Elementary;
            _path.Add(origin);
        }
        
        /// <summary>
        /// No origin or path entry is recorded here; the tag is the bare class type name.
        /// </summary>
        protected Prefix(ExternalDefinition definition)
        {
            if (definition == null || null == definition.ClassType)
            {
                throw new ArgumentNullException();
            }

            _predicate = definition.ClassType;
            _tag = _predicate.Name;
        }
        
        protected Prefix(string tag, Type predicate)
        {
            _tag = tag;
            _predicate = predicate;
        }

        protected Prefix(string tag, Type predicate, Production origin)
            : this(origin)
        {
            _tag = tag;
            _predicate = predicate;
        }

        public Prefix(Syntax.Productions.Elementary origin, Type type) 
            : this((Production)origin)
        {
            _predicate = type;
            // The tag is just the type name, e.g. a predicate type Identifier gives "Identifier".
            _tag = string.Intern(string.Format("{0}", Predicate.Name));
        }

        public Prefix(Syntax.Productions.Elementary origin, Type type, string value)
            : this((Production)origin)
        {
            if (value == null) throw new ArgumentNullException("value");
            _tokenvalue = value;
            _predicate = type;
            // With a value the tag becomes "TypeName:value", e.g. type Keyword and value if give
            // "Keyword:if", which differs from the value-less "Keyword".
            _tag = string.Intern(string.Format("{0}:{1}", Predicate.Name, Value));
        }

        /// <summary>
        /// The refined prefix keeps only the element: the value and any further path entries of the
        /// given prefix are not carried over.
        /// </summary>
        public Prefix(Prefix prefix, Type refinetype)
            : this (prefix.Element, refinetype)
        {
            Debug.Assert(prefix.Predicate.IsAbstract);
            Debug.Assert(!refinetype.IsAbstract);
        }

        public override string ToString()
        {
            return "|-> " + Tag;
        }

        /// <summary>
        /// Modifies this instance and returns it, so chained calls share one object; an elementary
        /// production throws ArgumentException.
        /// </summary>
        public Prefix WithRule(Production p)
        {
            if (p is Syntax.Productions.Elementary)
                throw new ArgumentException();

            _path.Insert(0, p);
            return this;
        }

        /// <summary>
        /// If Value is null, the type test alone decides; otherwise Token.Match checks the value as
        /// well.
        /// </summary>
        public virtual bool Match(Token token)
        {
            var items = Predicate.IsAssignableFrom(token.GetType());

            if (items)
            {
                // Geprüft wird, ob der Tokentyp der Spezifikation entspricht (IS-A
                // Beziehung) und ob der Wert bzw. ein Teilwert (RE-Spezifikation)
                // mit der Tokenbeschreibung übereinstimmt.

                return Value == null || token.Match(Value);
            }

            return false;
        }

        public bool ContainsOrigin(Production p)
        {
            return _path.Contains(p);
        }
    }

}
