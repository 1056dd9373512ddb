using Common.Tokens;

namespace Common.Tokenization.RuleSets
{
    /// <summary>
    /// The rules of CFSL text: "$name" names an asset and reads as an identifier-with-suffix,
    /// "@name" names a variable; all else reads as with the common rules.
    /// </summary>
    public class CFSLRuleSet : TokenizerRuleCollection
    {
        public override Token ReadToken(string text, ref int position)
        {
            char c = text[position];

            if ((c == '$' || c == '@') && position + 1 < text.Length && (char.IsLetter(text[position + 1]) || text[position + 1] == '_'))
            {
                int start = position++;

                while (position < text.Length && IsWordCharacter(text[position]))
                {
                    position++;
                }

                string name = text.Substring(start, position - start);
                return c == '$' ? new IdentifierWithSuffix(name) : (Token)new Variable(name);
            }

            return base.ReadToken(text, ref position);
        }
    }
}
