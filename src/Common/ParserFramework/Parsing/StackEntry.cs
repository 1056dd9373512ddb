/*
 * Holds one entry of the parser state stack: a state number S, an optional Key, an ordered list of
 * child elements, and an optional result Target with its disposition. Elements can be tokens,
 * nested entries, EmptyResult markers or arbitrary result objects, so an entry forms a tree.
 * Tokens, GetLastToken and GetTarget walk that tree recursively, and the statement evaluator reads
 * it to build method arguments and property values.
 */
using Common.ParserFramework.Actions;
using Common.Tokens;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Common.ParserFramework.Parsing {
    internal class StackEntry {
        #region constructors & factories

        public StackEntry(int s) {
            this.S = s;
        }

        /// <summary>
        /// Starts an entry for state snext that keeps the previous entry's Target and TargetKind
        /// but none of its elements, so a result carries across a state change.
        /// </summary>
        public StackEntry(StackEntry previous, int snext) : this(snext) {
            this.Target = previous.Target;
            this.TargetKind = previous.TargetKind;
        }

        public StackEntry(int s, object target, TargetDisposition kind) : this(s) {
            this.Target = target;
            this.TargetKind = kind;
        }
        #endregion


        /// <summary>
        /// Produces a compact trace form such as S3:key(=Order)[tok|S4|&lt;EmptyResult&gt;]; tokens
        /// and nested entries use their own ToString, and any other element shows only its type
        /// name.
        /// </summary>
        public override string ToString() {
            var sb = new StringBuilder();

            if (Key != null)
                sb.Append("S" + S + ":" + Key);
            else
                sb.Append("S" + S);

            if (Target != null)
                sb.Append("(=" + Target.GetType().Name + ")");

            if (Elements.Any()) {
                sb.Append("[");
                bool first = true;

                foreach (var element in Elements) {
                    if (first) first = false; else sb.Append("|");
                    if (element is Token || element is StackEntry)
                        sb.Append(element.ToString());
                    else
                        sb.Append("<" + element.GetType().Name + ">");
                }
                sb.Append("]");
            }

            return sb.ToString();
        }

        private List<object> _elements = new List<object>();
        public int S { get; private set; }
        public int Count { get { return _elements.Count; } }

        public string Key { get; set; }
        public IEnumerable<object> Elements { get { return _elements; } }

        /// <summary>
        /// Flattens the tree depth-first into its tokens in element order and skips EmptyResult
        /// markers; any other element, such as a result object added with AddResult, makes
        /// enumeration throw ArgumentException when it is reached.
        /// </summary>
        public IEnumerable<Token> Tokens {
            get {
                foreach (var e in _elements) {
                    Token t;
                    if ((t =  e as Token) != null)
                        yield return t;
                    else if (e is StackEntry)
                        foreach (var tok in ((StackEntry)e).Tokens)
                            yield return tok;
                    else if (e is EmptyResult)
                        ;
                    else
                        throw new ArgumentException();
                }
            }
        }
        public object Target { get; private set; }
        public TargetDisposition TargetKind { get; private set; }

        public void Add(object o) {
            _elements.Add(o);
        }

        public void AddRange(IEnumerable<object> list) {
            foreach (var element in list)
                Add(element);
        }
        public void AddToken(Token token) {
            _elements.Add(token);
        }

        public void AddEntry(StackEntry entry) {
            _elements.Add(entry);
        }

        public void AddTokens(IEnumerable<Token> tokens) {
            _elements.AddRange(tokens);
        }

        public void AddResult(object target) {
            _elements.Add(target);
        }

        public void SetResult(object target, TargetDisposition disposition) {
            this.Target = target;
            this.TargetKind = disposition;
        }

        /// <summary>
        /// Extracts the last token in the element collection.
        /// </summary>
        public Token GetLastToken() {
            Token result = null;

            // Only the last element is inspected: a token is returned, a nested entry is searched
            // the same way, and anything else yields null even when earlier elements are tokens.
            if (_elements.Any()) {
                var last = _elements.Last();

                var token = last as Token;
                if (token != null)
                    result = token;
                else {
                    var entry = last as StackEntry;
                    if (entry != null)
                        result = entry.GetLastToken();
                    else
                        result = null;
                }
            }

            return result;
        }

        public object GetTarget() {
            object result = null;

            // Resolves the result from the last element: a nested entry gives its Target or, if it
            // has none, its own resolved result, and a last element that is not an entry is itself
            // the result. This entry's Target is used only when it has no elements, so [S2[tok]]
            // yields tok, while an empty entry with Target X yields X.
            if (_elements.Any()) {
                var last = _elements.Last();

                var entry = last as StackEntry;
                if (entry != null) {
                    if (entry.Target != null)
                        result = entry.Target;
                    else
                        result = entry.GetTarget();
                }
                else
                    result = last;
            } else
                result = Target;

            return result;
        }
    }
}
