namespace QUASADEX.Language.Support
{
    using Common.Tokenization;
    using Common.Tokenization.RuleSets;
    using Common.Tokens;
    using Common;
    using static QUASADEX.Converter.CommonConverters;


    using QUASADEX.Commands.Catalog;
    using QUASADEX.Interfaces;

    /// <summary>
    /// This parses a keyword string, evaluating logic carried in the keywords to bring 
    /// together logical constants within the keyword string.
    /// </summary>
    public partial class KeywordParser : IKeywordParser
    {
        /// <summary>
        /// A string representation of this object.
        /// </summary>
        /// <returns>A string representation of this object.</returns>
        public override string ToString()
        {
            return GetType().Name;
        }

        /// <summary>
        /// This traces a diagnostic message.
        /// </summary>
        /// <param name="format"></param>
        /// <param name="args"></param>
        /// <remarks>VERBOSE</remarks>
        [System.Diagnostics.Conditional("VERBOSE")]
        private void Trace(string format, params object [] args)
        {
            Log.Debug("[" + this + "] " + format, args);
        }

        /// <summary>
        /// This parses the argument as a keyword and returns an (abstract) representation IQualifier.
        /// </summary>
        /// <param name="argument">The arguments to be converted into Parameters.</param>
        /// <returns>A ParameterRepresentation of the argument.</returns>
        public IQualifier Parse(string argument)
        {
            // A fresh reader is made for every call, so repeated calls share no tokenizer state.
            TokenReader tr = new TokenReader();
            tr.Settings.DefaultRuleSet = new CFSLRuleSet();

            KeywordCollection unsimplified = new KeywordCollection();

            foreach(Token t in tr.Read(argument))
            {
                // Whitespace tokens are dropped here. The whitespace-based reduction rules
                // therefore never receive them from this path.
                if ( t is FileDelimiter || t is Whitespace)
                {
                    continue;
                }
                // Each remaining token is parsed on its own before simplification, and source
                // order is kept.
                unsimplified.AddElement(Parse(t));
            }

            // Simplify merges the flat collection into a single qualifier.
            return QualifierConverter.Simplify(unsimplified);
        }
    }
}
