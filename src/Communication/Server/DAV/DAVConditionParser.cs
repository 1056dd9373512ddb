using System.Linq;
using Common;
using Common.ParserFramework;
using Common.Tokenization;
using Common.Tokens;
using Communication.Server.DAV.Abstract;
using Communication.Server.DAV.Conditions;
using Communication.Server.DAV.Conditions.Elements;

namespace Communication.Server.DAV
{
    /// <summary>
    /// Parses an If header, for example "&lt;http://h/a&gt; (&lt;opaquelocktoken:1&gt; [\"e1\"])
    /// (Not &lt;urn:x&gt;)", by reducing its tokens with the condition rules.
    /// </summary>
    internal class DAVConditionParser : DAVObjectBase
    {
        public DAVCondition Parse(string text)
        {
            var stack = new ReductionStack(new ConditionRuleCollection());
            var reader = new TokenReader();
            reader.Settings.DefaultRuleSet = new ConditionTokenRules();

            foreach (var token in reader.Read(text).Where(t => !(t is StartOfFile || t is EndOfFile)))
            {
                stack.Reduce(token);
                stack.Push(token);
            }
            stack.Reduce(null);

            var lists = stack.OfType<TopLevelList>().ToList();
            if (lists.Count != stack.Count)
            {
                throw new DAVException(400, "E4327-31: DAV If header " + text.Quote() + " malformed.");
            }

            return new DAVCondition(lists);
        }

        /// <summary>
        /// URLs, tokens and entity tags each become one string, the keyword "Not" an identifier;
        /// brackets and parentheses stay tokens of their own.
        /// </summary>
        private class ConditionTokenRules : TokenizerRuleCollection
        {
            private const string Delimiters = "()<>[]\"";

            public override Token ReadToken(string text, ref int position)
            {
                var c = text[position];
                var start = position;

                if (c == '"')
                {
                    var end = text.IndexOf('"', position + 1);
                    position = (end < 0) ? text.Length : end + 1;
                    return new GeneralString(text.Substring(start + 1, position - start - (end < 0 ? 1 : 2)));
                }

                if (char.IsWhiteSpace(c) || Delimiters.IndexOf(c) >= 0)
                {
                    return base.ReadToken(text, ref position);
                }

                while (position < text.Length && !char.IsWhiteSpace(text[position]) && Delimiters.IndexOf(text[position]) < 0)
                {
                    position++;
                }

                var word = text.Substring(start, position - start);
                return "not".Equals(word, System.StringComparison.OrdinalIgnoreCase) ? new Identifier(word) : (Token)new GeneralString(word);
            }
        }
    }
}
