/*
 * Collects prefixes during a recursive walk over productions. AddPrefixes pushes the enclosing
 * production while its inner production reports prefixes, and AddPrefix stamps each reported
 * prefix with the productions on the stack before storing it.
 */
namespace Common.ParserFramework.Syntax
{
    using Common.Tokens;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    internal class PrefixSearch
    {
        public List<Prefix> Prefixes { get; private set; }

        public List<Suffix> Extensions { get; private set; }

        /// <summary>
        /// The production which is the rootof the extension tree, i.e. the first production of
        /// the sequence.
        /// </summary>
        public Production ExtensionRoot { get; private set; }

        /// <summary>
        /// A stack enumerates from the last pushed to the first pushed, so after AddPrefix the
        /// first pushed production becomes the prefix's Origin and the second its OriginParent.
        /// </summary>
        Stack<Production> _stack = new Stack<Production>();

        public PrefixSearch()
        {
            Prefixes = new List<Prefix>();
            Extensions = new List<Suffix>();
        }

        public void AddPrefix(Prefix prefix)
        {
            foreach (var elem in _stack)
            {
                prefix = prefix.WithRule(elem);
            }
            Prefixes.Add(prefix);
        }

        public void AddPrefixes(Production left, Production inner)
        {
            // A production already on the stack is not entered again, which ends the walk on
            // cyclic productions.
            if (_stack.Contains(left))
                return;

            try
            {
                _stack.Push(left);

                if (inner != null)
                    inner.SearchPrefixes(this);
            }
            finally
            {
                // Popping in finally keeps the stack balanced even when SearchPrefixes throws.
                _stack.Pop();
            }
        }
    }

}
