/*
 * Wraps a failure raised while evaluating production rule actions. The message is either fixed or
 * includes the production's text.
 */
using System;

namespace Common.ParserFramework.Exceptions
{
    public class RuleActionEvaluationException : Exception
    {
        public RuleActionEvaluationException(Exception inner)
            : base("L3348-12: production rule-action evaluation failed.", inner)
        {
        }

        public RuleActionEvaluationException(Syntax.Production production, Exception inner)
            : base("L2051-12: production [" + production.ToText() + "] rule-action evaluation failed.", inner)
        {
        }
    }
}
