namespace QUASADEX.Language.Support.Keywords
{
    using QUASADEX.Commands.Catalog;
    using Common;
    using Common.ParserFramework;
    using Common.Tokens;

    using System.Linq;

    /// <summary>
    /// This rule reduces a sequence of keyword atoms into a keyword.
    /// </summary>
    class KeywordKeywordReductionRule : ReductionRule
    {
        /// <summary>
        /// This applies the reduction
        /// </summary>
        /// <param name="s">The reduction stack.</param>
        /// <param name="la">The current lookahead symbol.</param>
        /// <returns>True if the rule was applied.</returns>
        public override bool Apply(ReductionStack s, object la)
        {
            // Joins only when the lookahead ends a word, so a multi-token word is reduced once it
            // is complete.
            if (ReducesToKeyword(la))
            {
                IQualifier qx;

                int i = -1;
                // Counts back over the contiguous GeneralString tokens at the top of the stack. If
                // i ends at -3, there were two of them.
                while (s.Match<GeneralString>(i))
                {
                    i--;
                }
                // When i is still -1 no string was found, so nothing is reduced.
                if (i < -1)
                {
                    // The tokens are joined with no separator, so adjacent pieces such as "ab" and
                    // "cd" become "abcd".
                    string keyword = s.GetRange(i, 0)
                                      .OfType<Token>()
                                      .Select(e => e.Value)
                                      .ToSeparatorList(""); 

                    // A following colon makes the word a prefix instead of a keyword.
                    if (IsPrefixSeparator(la))
                    {
                        qx = new PrefixQualifier(keyword);
                    }
                    else
                    {
                        qx = new KeywordQualifier(keyword);
                    }

                    // -(i+1) is the number of strings consumed; for i = -3 that is 2.
                    s.Replace(-(i + 1), qx);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// This evaluates the current lookahead to determine whether it is a reduction item terminator.
        /// </summary>
        /// <param name="la">The current lookahead.</param>
        /// <returns>True if the reduction item terminator is hit.</returns>
        private bool ReducesToKeyword(object la)
        {
            if (la is EndOfFile) return true;
            if (la is Bracket) return true;
            if (la is Interpunction) return true;
            if (la is Separator) return true;
            if (la is VerticalBar) return true;
            if (la is Whitespace) return true;
            if (la is AtSign) return true;

            return false;
        }

        /// <summary>
        /// This tests whether the lookahead is a prefix separator.
        /// </summary>
        /// <param name="la">The lookahead.</param>
        /// <returns>True</returns>
        private bool IsPrefixSeparator(object la)
        {
            if (la is ColonSeparator)
            {
                return true;
            }

            return false;
        }
    }
}
