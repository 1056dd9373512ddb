namespace QUASADEX.Language.Support
{
    using System;
    using System.Collections.Generic;

    using Common.ParserFramework;
    using Common.Tokens;

    using QUASADEX.Commands.Catalog;
    using QUASADEX.Language.Support.Keywords;

    public partial class KeywordParser
    {
        /// <summary>
        /// This reduces one token to a qualifier: a word gives a keyword, and the parts of a
        /// separated or quoted string give sequences, choices, prefixes and optional parts.
        /// </summary>
        /// <param name="argument">The token to be converted.</param>
        /// <returns>The qualifier the token stands for.</returns>
        public IQualifier Parse(Token argument)
        {
            var stack = new ReductionStack(new KeywordParserReductionRules());

            stack.Push(new StartOfFile());
            foreach (Token token in GetElements(argument))
            {
                stack.Reduce(token);
                stack.Push(token);
            }
            stack.Reduce(new EndOfFile());

            if (stack.Count != 1 || !(stack[0] is IQualifier))
            {
                throw new ArgumentException("E2228-11: keyword [" + argument + "] does not reduce to a qualifier.");
            }

            return (IQualifier)stack[0];
        }

        /// <summary>
        /// The quotes around a quoted string are no part of its keywords.
        /// </summary>
        private static IEnumerable<Token> GetElements(Token argument)
        {
            if (argument is QuotedString quoted)
            {
                foreach (Token token in quoted.Elements)
                {
                    if (!(token is SingleQuote || token is DoubleQuote))
                    {
                        yield return token;
                    }
                }
            }
            else if (argument is SeparatedString separated)
            {
                foreach (Token token in separated.Elements)
                {
                    yield return token;
                }
            }
            else
            {
                yield return argument;
            }
        }
    }
}
