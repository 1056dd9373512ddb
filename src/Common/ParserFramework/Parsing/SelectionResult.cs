/*
 * Wraps the value chosen by class selection so it can sit on the selection stack apart from
 * tokens. ToString shows the wrapped value's type name.
 */
using Common.ParserFramework.Exceptions;

namespace Common.ParserFramework.Parsing
{
    internal class SelectionResult
    {
        public object Value { get; private set; }

        public SelectionResult(object value)
        {
            Value = value;
        }

        public override string ToString()
        {
            return ("==[" + Value.GetType().Name + "]");
        }
    }
}
