/*
 * Builds qualifier sequences on the reduction stack from adjacent qualifiers and separators. Two
 * adjacent qualifiers are joined first, and a qualifier followed by a separator takes the
 * separator in as a QualifierSeparator element. A separator directly after an opening bracket
 * becomes a standalone QualifierSeparator. A sequence already on the left is extended in place, so
 * a run of elements stays one flat sequence.
 */
namespace QUASADEX.Language.Support.Keywords
{
    using QUASADEX.Commands.Catalog;
    using Common;
    using Common.ParserFramework;
    using Common.Tokens;

    /// <summary>
    /// This class reduces a model/disk/name/redo style sequence to a QualifierSequence instance.
    /// </summary>
    public class QualifierSequenceReductionRule : ReductionRule
    {
        static readonly Predicate[] Pattern1 = new Predicate[]
        {
            PredicateFactory.ClassType(typeof(IQualifier)),
            PredicateFactory.ClassType(typeof(Separator))
        };
        static readonly Predicate[] Pattern2 = new Predicate[]
        {
            PredicateFactory.ClassType(typeof(IQualifier)),
            PredicateFactory.ClassType(typeof(IQualifier))
        };
        static readonly Predicate[] Pattern3 = new Predicate[]
        {
            PredicateFactory.ClassType(typeof(BracketOpen)),
            PredicateFactory.ClassType(typeof(Separator))
        };

        /// <summary>
        /// This method applies the reduction pattern.
        /// </summary>
        /// <param name="s">The reduction stack.</param>
        /// <param name="la">The current lookahead token.</param>
        /// <returns>True if the rule has been applied.</returns>
        public override bool Apply(ReductionStack s, object la)
        {
            // Pattern2 is tried before Pattern1, so two qualifiers merge before a separator is
            // taken in; for example, [a, b] becomes Seq(a, b).
            if (s.MatchRight(Pattern2))
            {
                QualifierSequence qs;

                IQualifier left = s.Get<IQualifier>(-2);
                IQualifier right = s.Get<IQualifier>(-1);
                // Only a sequence on the left is extended; a sequence on the right is added as a
                // single element and so ends up nested.
                if (left is QualifierSequence)
                {
                    qs = (QualifierSequence)left;
                    qs.AddElement(right);
                }
                else
                {
                    qs = new QualifierSequence();
                    qs.AddElement(left);
                    qs.AddElement(right);

                }
                s.Replace(2, qs);

                return true;
            }
            else if (s.MatchRight(Pattern1))
            {
                QualifierSequence qx;

                IQualifier left = s.Get<IQualifier>(-2);
                // The separator keeps its token text. For example [a, sep] becomes Seq(a, sep),
                // and a following qualifier b then matches Pattern2 and is appended, giving Seq(a,
                // sep, b).
                QualifierSeparator sep = new QualifierSeparator(s.Get<Separator>(-1).Value);
                if (left is QualifierSequence)
                {
                    qx = (QualifierSequence)left;
                    qx.AddElement(sep);
                }
                else
                {
                    qx = new QualifierSequence();
                    qx.AddElement(left);
                    qx.AddElement(sep);

                }
                s.Replace(2, qx);

                return true;
            }
            else if (s.MatchRight(Pattern3))
            {
                // Replace(1, ...) swaps only the separator token and leaves the opening bracket
                // below it on the stack.
                QualifierSeparator sep = new QualifierSeparator(s.Get<Separator>(-1).Value);

                s.Replace(1, sep);

                return true;
            }

            return false;
        }
    }
}
