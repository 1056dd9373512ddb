/*
 * Represents a named reference to a definition inside a production tree. The key comes from a
 * token, and the target is looked up once through the parser and stored as Inner. Prefix search,
 * suffix search and text output then depend on whether the reference counts as a prefix or a
 * suffix.
 */
namespace Common.ParserFramework.Syntax
{
    using Common.Tokenization;
    using Common.Tokens;
    using Definitions;
    using Syntax.Productions;
    using Syntax.Suffixes;

    /// <summary>
	/// Verweis auf eine Definition in der BNF
	/// </summary>
    public class DefinitionReference : DerivedProduction
	{
        public string Key { get; private set; }
        public Definition Definition { get { return Inner as Definition; } }

        /// <summary>
        /// True when the base says so, or when the resolved target is an internal or main
        /// definition; while Inner is still null only the base result counts.
        /// </summary>
        public override bool IsSuffix
        { 
            get
            {
                if (base.IsSuffix)
                    return true;
                else if (Inner is InternalDefinition)
                    return true;
                else if (Inner is MainDefinition)
                    return true;
                return false;
            }
        }

        public DefinitionReference(Token key) { Key = key.Value; }

        /// <summary>
        /// Lookup runs only while Inner is unset, so a resolved target is kept; the cast throws
        /// InvalidCastException for any other kind of reduction stack.
        /// </summary>
        internal override void ResolveReferences(ReductionStack s)
        {
            if (Inner == null)
                Inner = ((SyntaxDefinitionParser) s).LookupDefinition(Key);
        }

        internal override void SearchPrefixes(PrefixSearch search)
        {
            if (IsPrefix)
                base.SearchPrefixes(search);
        }

        /// <summary>
        /// Adds one conversion suffix wrapping this reference itself instead of descending into the
        /// target.
        /// </summary>
        internal override void SearchSuffixes(SuffixSearch search)
        {
            if (IsSuffix)
                search.AddSuffix(new ConversionSuffix(this));
        }

        /// <summary>
        /// A reference that is not a prefix is written as "~" followed by its key.
        /// </summary>
        internal override void WriteTo(TokenWriter writer)
        {
            if (!IsPrefix)
                writer.Write("~");
            writer.Write(Key);
        }
    }

}
