/*
 * Merges adjacent qualifiers at the top of the reduction stack. Two qualifiers become a sequence,
 * and a sequence absorbs a following qualifier. Qualifiers split by a vertical bar become a
 * choice, and a qualifier followed by an at sign becomes a sequence ending in a prefix qualifier.
 * Patterns are tested in a fixed order, the first match wins, and at most one reduction happens
 * per call.
 */
namespace QUASADEX.Language.Support.Keywords
{
    using QUASADEX.Commands.Catalog;
    using Common;
    using Common.ParserFramework;
    using Common.Tokens;


    /// <summary>
    /// This rule reduces keyword sequences.
    /// </summary>
    class KeywordItemReductionRule : ReductionRule
    {
        /// <summary>
        /// Each pattern matches on concrete Qualifier types, not on the IQualifier interface.
        /// </summary>
        static readonly Predicate[] Pattern1 = new Predicate[]
        {
            PredicateFactory.ClassType(typeof(Qualifier)),
            PredicateFactory.ClassType(typeof(Qualifier))
        };
        static readonly Predicate[] Pattern3 = new Predicate[]
        {
            PredicateFactory.ClassType(typeof(QualifierSequence)),
            PredicateFactory.ClassType(typeof(Qualifier))
        };
        static readonly Predicate[] Pattern4 = new Predicate[]
        {
            PredicateFactory.ClassType(typeof(Qualifier)),
            PredicateFactory.ClassType(typeof(VerticalBar)),
            PredicateFactory.ClassType(typeof(Qualifier))
        };
        static readonly Predicate[] Pattern5 = new Predicate[]
        {
            PredicateFactory.ClassType(typeof(Qualifier)),
            PredicateFactory.ClassType(typeof(AtSign))
        };

        /// <summary>
        /// This method applies the reduction pattern.
        /// </summary>
        /// <param name="s">The reduction stack.</param>
        /// <param name="la">The current lookahead token.</param>
        /// <returns>True if the rule has been applied.</returns>
        public override bool Apply(ReductionStack s, object la)
        {
            if (s.MatchRight(Pattern1))
            {
                QualifierCombination qsx = new QualifierSequence().WithElement(s.Get<Qualifier>(-2))
                                                                  .WithElement(s.Get<Qualifier>(-1));

                s.Replace(2, qsx);

                return true;
            }
            else if (s.MatchRight(Pattern3))
            {
                QualifierSequence qs = s.Get<QualifierSequence>(-2);
                // The existing sequence is extended in place and put back, so the two stack
                // entries become one; for example, [Seq(a,b), c] becomes [Seq(a,b,c)].
                qs.AddElement(s.Get<Qualifier>(-1));

                s.Replace(2, qs);

                return true;
            }
            else if (s.MatchRight(Pattern4))
            {
                Qualifier left = s.Get<Qualifier>(-3);
                Qualifier right = s.Get<Qualifier>(-1);

                QualifierCombination qc;
                // A choice already on the left absorbs the new alternative, so a|b|c builds one
                // flat choice of three rather than nested choices.
                if (left is QualifierChoice)
                {
                    qc = (QualifierChoice)left;
                    qc.AddElement(right);
                }
                else
                {
                    qc = new QualifierChoice();
                    qc.AddElement(left);
                    qc.AddElement(right);
                }

                // Replace(3, ...) removes the left qualifier, the bar and the right qualifier,
                // leaving only the choice.
                s.Replace(3, qc);

                return true;
            }
            else if (s.MatchRight(Pattern5))
            {
                Qualifier left = s.Get<Qualifier>(-2);
                // The at sign token's own text becomes the value of the prefix qualifier that
                // closes the new sequence.
                Token pre = s.Get<Token>(-1);

                s.Replace(2, new QualifierSequence().WithElements(new Qualifier[]
                    {
                        left,
                        new PrefixQualifier( pre.Value)
                    }));
                return true;
            }
            // No pattern matched, so the stack is left untouched.
            return false;
        }
    }
}
