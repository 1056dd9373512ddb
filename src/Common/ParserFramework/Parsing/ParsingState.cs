/*
 * Holds one state of the generated parse table. While the table is built, prefix transitions are
 * added and checked against existing ones for conflicts, with at most one default transition for
 * anything else. Productions with external prefixes get a shared intermediate state from the
 * generator, plus a dispatcher transition that moves there. Once Freeze is called, the transitions
 * are fixed in priority order with the default last, further additions throw, and only then may
 * Transitions be read.
 */
using Common.ParserFramework.Abstract;
using Common.ParserFramework.Exceptions;
using Common.ParserFramework.Syntax;
using Common.ParserFramework.Syntax.Prefixes;
using Common.Tokens;
using System;
using SC = System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Common.ParserFramework.Parsing
{
    /// <summary>
    /// A parser state defines its transitions based on the incoming token.
    /// </summary>
    internal class ParsingState : IParsingState
    {
        #region Members

        private readonly TableGenerator _generator;
        private SC::List<ITransition> _transitions;
        /// <summary>
        /// Snapshot built by Freeze; it stays unset until then, which is why Transitions refuses to
        /// be read earlier.
        /// </summary>
        private SC::IEnumerable<ITransition> _orderedtransitions;
        private bool _frozen = false;

        #endregion

        #region Properties


        public int Index { get; }

        /// <summary>
        /// Fallback used when no prefix matches; it is set from a null or AllPrefix prefix and may
        /// be set only once.
        /// </summary>
        public ITransition? DefaultTransition { get; private set; }

        public SC::IEnumerable<ITransition> Transitions
        {
            get
            {
                if (!this._frozen) throw new InvalidOperationException();
                return _orderedtransitions;
            }
        }

        public Production Rule { get; private set; }

        #endregion

        #region Ctor

        public ParsingState(TableGenerator g, int index, Production p)
        {
            this.Rule = p;
            this._transitions = new SC::List<ITransition>();
            this.Index = index;
            _generator = g;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Displays the result.
        /// </summary>
        public override string ToString()
        {
            return "S" + this.Index.ToString();
        }


        /// <summary>
        /// A null prefix becomes the default transition; any other prefix is added as one keyed
        /// transition after a conflict check, so two equal ordinary prefixes cannot both be added
        /// to one state.
        /// </summary>
        public void AddTransition(Prefix? prefix, ProductionReductionRule rule)
        {
            if (this._frozen) throw new InvalidOperationException();

            PrefixEqualityComparer comparer;
            Prefix[] prefixes;
            bool conflicts = true;

            // change 3336-22: integrate predicate for reporting empty prefix list
            if (prefix == null)
            {
                if (this.DefaultTransition != null)
                {
                    throw new InvalidOperationException("a default transition already exists.");
                }
                this.DefaultTransition = Transition.CreateAll(rule);
            }
            else
            {

                if (prefix is ExternalPrefix || prefix is DispatcherPrefix)
                {
                    prefixes = new[] { prefix };
                    conflicts = false;
                }
                else if (prefix is AllPrefix)
                {
                    this.AddTransition(null, rule);
                    return;
                }
                else if (prefix.Predicate.IsAbstract)
                {
                    System.Diagnostics.Debug.Assert(prefix.Value is null);
                    prefixes = new[] { prefix };
                }
                else
                {
                    prefixes = new[] { prefix };
                }

                comparer = new PrefixEqualityComparer();
                SC::HashSet<Prefix> set = new SC::HashSet<Prefix>(prefixes, comparer);

                // change 3336-?: check for prefix conflicts without sub-type priority
                if (conflicts)
                {
                    foreach (var r in this._transitions)
                    {
                        if (set.Contains(r.Head, comparer))
                        {
                            StringBuilder builder = new StringBuilder();
                            builder.Append("while processing rule ");
                            builder.Append("[" + this.Rule.Name + "] ");
                            builder.Append(Rule.ToText().Quote());
                            builder.AppendLine();
                            builder.Append(" production " + r.Head.Origin.ToText().Quote());
                            builder.Append(" conflicts with " + set.Select(e => e.Origin.ToText().Quote()).ToSeparatorList());
                            var confl = set.Where(e => comparer.Equals(e, r.Head));
                            foreach (var item in confl)
                            {
                                builder.AppendLine();
                                builder.Append(" on " + item + " and " + r.Head);
                            }

                            throw new SyntaxConflictException(builder.ToString());
                        }
                    }
                }

                foreach (var item in set)
                {
                    this._transitions.Add(Transition.CreatePrefix(item, rule));
                }
            }
        }

        /// <summary>
        /// Add transitions for a production to this state.
        /// </summary>
        public void AddTransitions(Production p, bool eat, Func<ProductionReductionRule, ProductionReductionRule> setup)
        {
            // Adds one transition per prefix of the production, passing each new rule through
            // setup first; ordinary prefixes honour eat, while external prefixes always get a rule
            // with Eat false.
            if (this._frozen) throw new InvalidOperationException();
            var dict = new SC::Dictionary<System.Type, Prefix>();
            ParsingState? intermediate = null;

            var prefixes = ValidatePrefixes(p);
            foreach (var prefix in prefixes)
            {
                if (prefix is ExternalPrefix)
                {
                    // One intermediate state is created lazily and shared by all external prefixes
                    // of this production.
                    if (intermediate == null) intermediate = this._generator.CreateIntermediateState(this.Rule);
                    var redop = setup(new ProductionReductionRule(p, false));
                    var xp = (ExternalPrefix)prefix;
                    // Keyed on the prefix's class type; two external prefixes with the same class
                    // type make Dictionary.Add throw.
                    dict.Add(xp.ClassType, xp);
                    // External prefixes are processed in the intermediate state
                    intermediate.AddTransition(prefix, redop);
                    //  and main state is suspended waiting for the dispatcher to return
                    this.AddTransition(prefix, redop);
                }
                else
                {
                    var predop = setup(new ProductionReductionRule(p, eat));
                    this.AddTransition(prefix, predop);
                }
            }

            // When an external prefix was seen, a dispatcher prefix over all recorded class types
            // gets a non-eating rule typed by the dispatcher's predicate types that moves to the
            // intermediate state; this rule skips setup.
            if (dict.Any())
            {
                var dispatcher = new Syntax.Prefixes.DispatcherPrefix(dict.Keys);
                this.AddTransition(dispatcher, new ProductionReductionRule(p, false)
                    .WithSyntaxType(dispatcher.PredicateTypes).WithNext(intermediate));
            }
        }

        /// <summary>
        /// Must be called exactly once; afterwards AddTransition and AddTransitions throw, and
        /// Transitions becomes readable.
        /// </summary>
        public void Freeze()
        {
            if (this._frozen) throw new InvalidOperationException();
            this._orderedtransitions = this.OrderTransitions().ToArray();
            this._frozen = true;
        }

        /// <summary>
        /// Searches the transitions in priority order, so the matching transition with the best
        /// priority wins.
        /// </summary>
        public ITransition? GetNext(Token token)
        {
            // Works on the unfrozen list, so it can be used during table building; OrderBy is
            // stable, so among equal priorities the earliest added match wins.
            var candidate = this._transitions
                .OrderBy(t => t.Priority)
                .Where(t => t.Head.Match(token))
                .FirstOrDefault();

            // The default transition is only a fallback; null is returned when neither a prefix
            // nor a default exists.
            if (candidate is null)
                if (this.DefaultTransition is object)
                    return this.DefaultTransition;

            return candidate;
        }

        #endregion

        #region Privates

        // change 3336-22: integrate predicate for reporting empty prefix list
        private SC::IEnumerable<Prefix> ValidatePrefixes(Production p)
        {
            // A production that yields no prefixes cannot start any transition, so it is rejected
            // with its text in the message; SearchPrefixes is evaluated again for the return
            // value.
            if (!p.SearchPrefixes().Any())
            {
                throw new Exception("no prefixes for production " + p.ToText().Quote() + " [" + p + "].");
            }
            return p.SearchPrefixes();
        }

        /// <summary>
        /// Orders the transitions by priority, followed by the default transition.
        /// </summary>
        private SC::IEnumerable<ITransition> OrderTransitions()
        {
            // Sorting by priority keeps insertion order for ties, and the default comes last, so
            // readers scanning in order reach it after every prefix.
            foreach (var item in _transitions.OrderBy(t => t.Priority))
            {
                yield return item;
            }

            if (this.DefaultTransition is object)
            {
                yield return this.DefaultTransition;
            }
        }
        #endregion
    }
}
