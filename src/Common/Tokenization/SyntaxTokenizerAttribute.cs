using System;

namespace Common.Tokenization
{
    /// <summary>
    /// Names the TokenizerRuleCollection that reads the text of a syntax class from its first token
    /// on.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class SyntaxTokenizerAttribute : Attribute
    {
        public Type RuleType { get; }

        public SyntaxTokenizerAttribute(Type ruletype)
        {
            RuleType = ruletype;
        }
    }
}
