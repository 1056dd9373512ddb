using System;
using System.Collections.Generic;

using Common.Tokenization;

namespace Common.Tokens
{
    /// <summary>
    /// A piece of text read by a TokenReader; its class tells its kind and Value holds its text.
    /// </summary>
    public abstract class Token
    {
        private List<object> _results;

        protected Token(string value)
        {
            Value = value;
        }

        public string Value { get; }

        public ITokenLocation Location { get; internal set; }

        /// <summary>
        /// Results that a parser associated with this token, in the order they were added.
        /// </summary>
        public IEnumerable<object> Results
        {
            get { return (IEnumerable<object>)_results ?? new object[0]; }
        }

        /// <summary>
        /// Compares the text, ignoring case, so keywords match however they are written.
        /// </summary>
        public virtual bool Match(string value)
        {
            return string.Equals(Value, value, StringComparison.OrdinalIgnoreCase);
        }

        public Token WithResult(object result)
        {
            if (_results == null)
            {
                _results = new List<object>();
            }

            _results.Add(result);
            return this;
        }

        public override string ToString()
        {
            return Value;
        }
    }
}
