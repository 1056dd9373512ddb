namespace QUASADEX.Language.Support.Keywords
{
    using QUASADEX.Commands.Catalog;
    using Common;
    using Common.ParserFramework;
    using Common.Tokens;

    /// <summary>
    /// This class reduces whitespace separated qualifiers to a QualifierChoice instance.
    /// </summary>
    class QualifierChoiceReductionRule : ReductionRule
    {
        static readonly Predicate[] Pattern1 = new Predicate[]
        {
            PredicateFactory.ClassType(typeof(IQualifier)),
            PredicateFactory.ClassType(typeof(Whitespace)),
            PredicateFactory.ClassType(typeof(IQualifier))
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
                QualifierChoice qc;

                IQualifier left = s.Get<IQualifier>(-3);
                IQualifier right = s.Get<IQualifier>(-1);
                // An existing choice is extended in place, so repeated alternatives stay flat.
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

                s.Replace(3, qc);

                return true;
            }
            return false;
        }
    }
}
