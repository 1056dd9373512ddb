/*
 * Base class for table transitions: each pairs an optional prefix head with the production rule it
 * leads to, and subclasses decide whether a look-ahead matches. CreatePrefix picks the subclass
 * from the prefix type, and CreateAll builds a transition with no head.
 */
using Common.ParserFramework.Abstract;
using Common.ParserFramework.Parsing.Transitions;
using Common.ParserFramework.Syntax;
using Common.ParserFramework.Syntax.Prefixes;
using System;

namespace Common.ParserFramework.Parsing {
    internal abstract class Transition : ITransition {
        public IPrefix? Head { get; }
        /// <summary>
        /// A transition without a head, as built by CreateAll, shows the tag * and has a null
        /// Predicate.
        /// </summary>
        public string Tag { get { return Head == null ? "*" : Head.Tag; } }
        public TransitionKind Kind { get { return this.GetKind(); } }
        /// <summary>
        /// Common transition interface to the Prefix.Predicate method
        /// which is only meaninful internally for Terminal and Dispatch
        /// prefixes; other values return a System.Type for nonTerminal
        /// transitions.
        /// </summary>
        public Type? Predicate { get { return Head?.Predicate; } }
        public IProductionRule Rule { get; }
        /// <summary>
        /// Priority defaults to 0, and Table.SelectTransition compares it between the first two
        /// matching transitions to detect a tie.
        /// </summary>
        public virtual int Priority { get { return 0; } }

        protected Transition(ProductionReductionRule rule) {
            // A null rule is rejected at construction, so Rule is never null.
            this.Rule = rule ?? throw new ArgumentNullException();
        }

        protected Transition(Prefix head, ProductionReductionRule rule) : this(rule) {
            this.Head = head;
        }

        public static Transition CreateAll(ProductionReductionRule rule) {
            return new AllTransition(rule);
        }

        public static Transition CreatePrefix(Prefix prefix, ProductionReductionRule rule) {
            if (prefix is ExternalPrefix external)
                return new NonTerminalTransition(external, rule);
            else if (prefix is TerminalPrefix)
                return new TerminalTransition(prefix, rule);
            else if (prefix is DispatcherPrefix)
                return new DispatchTransition(prefix, rule);
            else
                throw new NotImplementedException();
        }

        public override string ToString() {
            return GetType().Name;
        }

        public abstract bool Match(object? la);
    }
}
