using System;
using System.Collections.Generic;

using Common;
using Common.ParserFramework;
using Common.Tokenization.RuleSets;
using Common.Tokens;

using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Factory;

namespace QUASADEX.Language
{
    /// <summary>
    /// Parses CFSL text into the command it writes: the leading words select one of the command
    /// types, whose syntax then sets its fields.
    /// </summary>
    public class CFSLParser : ICFSLParserTokenResult
    {
        private readonly ProductionCache _cache = new ProductionCache();

        private readonly TypeCollection _types;

        /// <param name="types">The commands and the syntax types they use.</param>
        public CFSLParser(IEnumerable<Type> types)
        {
            _types = new TypeCollection(types);
            _cache.LoadTypes(_types, false);
        }

        public object Parse(string text, CFSLParserParameters parameters = null)
        {
            return CreateParser(parameters?.BaseURI).Parse(text);
        }

        public object Parse(string text, out IEnumerable<Token> tokens)
        {
            return CreateParser(null).Parse(text, out tokens);
        }

        private SyntaxParser CreateParser(string baseuri)
        {
            IParserContextObject context = new ParserContextObject();
            context.SetCache(_cache);

            return new SyntaxParser(_cache, _types)
            {
                BaseURI = baseuri,
                RuleSet = new CFSLRuleSet(),
                ContextObject = context
            };
        }
    }
}
