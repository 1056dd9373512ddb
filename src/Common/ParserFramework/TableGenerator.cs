/*
 * Builds the parsing state table for a production by recursively walking its production tree.
 * GetStartState finds or creates one ProductionStates entry per production in _map and generates
 * that production's states on first request, so a shared subproduction is generated only once.
 * Each Generate method creates start, intermediate, stop and sometimes initial and final states.
 * It links them with transitions whose reduction rules push a child's start state, go to a next
 * state, run actions or pop. Generate resets the nesting stack, builds from the root, checks the
 * root entry, freezes all states and wraps them in a Table.
 */
namespace Common.ParserFramework
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Exceptions;
    using Parsing;
    using Syntax;
    using Syntax.Definitions;
    using Syntax.Productions;
    using Syntax.Prefixes;
    using Syntax.Suffixes;
    using System.Text;
    using Abstract;
    using System.Diagnostics;
    using System.ComponentModel.Design;

    /// <summary>
    /// generates the parsing state table for a production
    /// </summary>
    internal class TableGenerator
    {
        /// <summary>
        /// Non-empty only while the outer form of an OuterProduction is being built; any
        /// OuterProduction generated during that time gets its inner form only.
        /// </summary>
        Stack<Production> _nesting;

        public bool UseInner { get; set; } = false;

        readonly List<ParsingState> _states = new List<ParsingState>();

        /// <summary>
        /// Most Generate methods create their start state before fetching child start states, so a
        /// recursive reference back to a production in progress finds Start already set and does
        /// not generate it again.
        /// </summary>
        Dictionary<Production, ProductionStates> _map = new Dictionary<Production, ProductionStates>();

        public TableGenerator() { }

        [Conditional("VERBOSE")]
        void Trace(string format, params object[] args)
        {
            Log.Trace(format, args);
        }

        /// <summary>
        /// Writes one line per production with its start, stop, text and intermediate states, then
        /// each state and one line per transition, and ends with the main production's states. It
        /// reads _main, so it throws NullReferenceException before Generate has run.
        /// </summary>
        public string ToSummaryString()
        {
            var sb = new StringBuilder();

            foreach (var kv in _map)
            {
                sb.AppendFormat("  {0,-40} {1,10} {2,10} {3} {4}", 
                    kv.Key, 
                    kv.Value.Start, 
                    kv.Value.Stop, 
                    kv.Key.ToText(), 
                    kv.Value.IntermediateStates.ToSeparatorList());
                sb.AppendLine();

                foreach (var state in kv.Value.States)
                {
                    sb.AppendFormat("    {0,-38}", state);
                    sb.AppendLine();

                    foreach (var transition in state.Transitions)
                    {
                        sb.Append("R3336-03: TODO: diagnostics");
                        sb.AppendLine();                        
                    }
                }
            }
            
            sb.AppendFormat("main: I:{0} Start:{1} Stop:{2} Final:{3}", _main.Initial, _main.Start, _main.Stop, _main.Final);
            sb.AppendLine();

            return sb.ToString();
        }

        ProductionStates _main;

        /// <summary>
        /// Only the nesting stack is renewed here; _map and _states persist, so a second call on
        /// the same instance reuses and extends the states of the first.
        /// </summary>
        public Table Generate(Production p)
        {
            _nesting = new Stack<Production>();
            GetStartState(p);
            // _main keeps the root entry for ToSummaryString.
            var states = _main = _map[p];

            // If the root entry fails ValidateTop, generation stops with TableGeneratorException.
            if (!states.ValidateTop())
                throw new TableGeneratorException("E3257-18: production " + p + " did not generate the necessary states.");

            foreach (var state in _states)
                state.Freeze();

            return new Table(_states, states);
        }

        /// <summary>
        /// The first matching type test picks the generator; a production of none of these types
        /// throws ArgumentException.
        /// </summary>
        ParsingState GenerateProduction(Production p)
        {
            ParsingState state;

            if (p is Elementary)
                state = GenerateElementary(p);
            
            else if (p is Sequence)
                state = GenerateSequence((Sequence)p);
            
            else if (p is Alternative)
                state = GenerateAlternative((Alternative)p);
            
            else if (p is Multiplicity)
                state = GenerateMultiplicity((Multiplicity)p);
            
            else if (p is OuterProduction)
                state = GenerateOuterProduction((OuterProduction)p);
            
            else if (p is DefinitionReference)
                state = GenerateDefinitionReference((DefinitionReference)p);
            
            else if (p is InternalDefinition || p is MainDefinition)
                state = GenerateInternalDefinition((Definition)p);

            else if (p is ExternalDefinition)
                state = GenerateExternalDefinition((ExternalDefinition)p);
            
            else if (p is Extension)
                state = GenerateExtension((Extension)p);

            else if (p is Empty)
                state = GenerateEmptyProduction((Empty)p);

            else
                throw new ArgumentException();

            return state;
        }

        /// <summary>
        /// One transition without a prefix pops at once, so the empty production consumes nothing
        /// and returns.
        /// </summary>
        ParsingState GenerateEmptyProduction(Empty p)
        {
            var start = CreateStartState(p);
            start.AddTransition(null, CreateReductionRule(p, false).Pop());
            return start;
        }

        /// <summary>
        /// With a Right part, start branches on Right's prefixes, creating a ClassType object and
        /// going to inter; inter then pushes Right's start, runs Left's after-actions and continues
        /// at stop. Without Right, start creates the object directly and goes to stop, which pops.
        /// </summary>
        ParsingState GenerateExtension(Extension p)
        {
            var start = CreateStartState(p);
            var inter = CreateIntermediateState(p);
            var stop = CreateStopState(p);

            if (p.Right != null)
            {
                var rightStart = GetStartState(p.Right);
                AddPrefixTransitions(p.Right, start, (prefix, rule) => rule.Create(p.ClassType).WithNext(inter));
                inter.AddTransition(null, CreateReductionRule(p, false).WithNext(stop).Push(rightStart).WithActions(p.Left.ActionsAfter));
            }
            else
            {
                start.AddTransition(null, CreateReductionRule(p, false).Create(p.ClassType).WithActions(p.Left.ActionsAfter).WithNext(stop));
            }

            stop.AddTransition(null, CreateReductionRule(p, false).Pop());

            return start;
        }

        /// <summary>
        /// Start pushes the inner production's start through prefix transitions, running
        /// before-actions and continuing at stop; stop pops and attaches the definition key.
        /// </summary>
        ParsingState GenerateInternalDefinition(Definition p)
        {
            var start = CreateStartState(p);
            var stop = CreateStopState(p);

            var spush = GetStartState(p.Inner);
            start.AddTransitions(p.Inner, false, (rule) => rule.WithActions(p.ActionsBefore).WithNext(stop).Push(spush));

            stop.AddTransition(null, CreateReductionRule(p, false).Pop().WithKey(p.Key));

            return start;
        }

        /// <summary>
        /// A reference with no actions gets no states of its own: its Start is set to the target's
        /// start, so the target is used in place. With actions, it wraps a push and a pop like an
        /// internal definition, adding the key and after-actions on the pop.
        /// </summary>
        ParsingState GenerateDefinitionReference(DefinitionReference p)
        {
            // Fetched before any state of the reference exists, so the target is generated first.
            var spush = GetStartState(p.Inner);

            if (p.ActionsAfter.Any() || p.ActionsBefore.Any())
            {
                var start = CreateStartState(p);
                var stop = CreateStopState(p);
                start.AddTransitions(p.Inner, false, (rule) => rule.WithActions(p.ActionsBefore).WithNext(stop).Push(spush));

                var by = CreateReductionRule(p, false).Pop().WithKey(p.Key).WithActions(p.ActionsAfter);
                stop.AddTransition(null, by);
                return start;
            }
            return _map[p].Start = spush;
        }

        /// <summary>
        /// Elementary and external definitions are the only productions whose reduction rules are
        /// created here with eat set to true; both action lists run on the single popping
        /// transition.
        /// </summary>
        ParsingState GenerateElementary(Production p)
        {
            var start = CreateStartState(p);
            var rule = CreateReductionRule(p, true).Pop().WithActions(p.ActionsBefore).WithActions(p.ActionsAfter);
            start.AddTransition(null, rule);
            return start;
        }

        /// <summary>
        /// Three states in a chain: start matches an ExternalPrefix for the definition and runs
        /// before-actions, inter moves to stop, and stop runs after-actions and pops.
        /// </summary>
        ParsingState GenerateExternalDefinition(ExternalDefinition p)
        {
            var start = CreateStartState(p);
            var inter = CreateIntermediateState(p);
            var stop = CreateStopState(p);

            var call = CreateReductionRule(p, true).WithNext(inter).WithActions(p.ActionsBefore);
            var prefix = new ExternalPrefix(p);
            start.AddTransition(prefix, call);

            inter.AddTransition(null, CreateReductionRule(p, false).WithNext(stop));

            var next = CreateReductionRule(p, false).WithActions(p.ActionsAfter).Pop();
            stop.AddTransition(null, next);

            return start;
        }

        private void AttachTailEof(ParsingState s1, ParsingState s2, Production p)
        {
        }

        private void AttachTailPop(ParsingState s1, Production p)
        {
        }

        /// <summary>
        /// Start branches on the inner production's prefixes, pushing its start and continuing at
        /// stop; if inner can be empty, a transition without a prefix goes straight to stop. Stop
        /// runs the Stop part's before-actions and pops. end returns stop so that suffix
        /// transitions can be attached.
        /// </summary>
        ParsingState GenerateOuterProductionInner(OuterProduction p, out ParsingState end)
        {
            var start = CreateStartState(p);
            var stop = end = CreateStopState(p);

            var os = p.Inner;
            var spush = GetStartState(os);
            AddPrefixTransitions(os, start, (prefix, rule) => rule.WithNext(stop).Push(spush).WithActions(p.Start.ActionsAfter));
            if (os.CanBeEmpty)
            {
                start.AddTransition(null, CreateReductionRule(p, false).WithNext(end).WithActions(p.Start.ActionsAfter));
            }

            var rus = CreateReductionRule(p, false).Pop().WithActions(p.Stop.ActionsBefore);
            end.AddTransition(null, rus);

            return start;
        }

        /// <summary>
        /// The initial state matches the Start part and goes to si1; si1 pushes inner, or skips to
        /// si2 when inner can be empty; si2 matches the Stop part and reaches the final state. end
        /// returns si2.
        /// </summary>
        ParsingState GenerateOuterProductionOuter(OuterProduction p, out ParsingState end)
        {
            var start = CreateInitialState(p);
            var si1 = CreateIntermediateState(p);
            start.AddTransitions(p.Start, true, (r) => r.WithNext(si1).WithActions(p.Start.ActionsAfter));

            var si2 = CreateIntermediateState(p);
            var spush = GetStartState(p.Inner);
            si1.AddTransitions(p.Inner, false, (r) => r.WithNext(si2).Push(spush));

            if (p.Inner.CanBeEmpty)
            {
                var ema = CreateReductionRule(p, false).WithNext(si2);
                si1.AddTransition(null, ema);
            }

            end = si2;
            var sta = CreateFinalState(p);
            si2.AddTransitions(p.Stop, true, (r) => r.WithNext(sta).WithActions(p.Stop.ActionsBefore));

            return start;
        }

        /// <summary>
        /// The inner form is always built and sets Start. The outer form is built only at top
        /// level, when _nesting is empty, and its initial state is then the returned state.
        /// </summary>
        ParsingState GenerateOuterProduction(OuterProduction p)
        {
            ParsingState s;
            var recur = _nesting.Count() > 0;

            var renewList = new List<ParsingState>();

            ParsingState si2;
            s = GenerateOuterProductionInner(p, out si2);
            renewList.Add(si2);

            if (!recur)
            {
                _nesting.Push(p);
                ParsingState s3;
                s = GenerateOuterProductionOuter(p, out s3);
                renewList.Add(s3);
                _nesting.Pop();
            }

            // For an outer production bound to a definition, each suffix of its inner production
            // that has a Right part adds transitions on every state in renewList. There is one per
            // prefix of Right, pushing that prefix origin's start and returning to the same state,
            // so such suffixes can repeat.
            if (p.Definition != null)
            {
                var def = p.Definition;
                foreach (var state in renewList)
                {
                    foreach (var suffix in p.Inner.GetSuffixes())
                    {
                        var differs = ReferenceEquals(suffix.Definition, p.Definition);

                        if (suffix.Right != null)
                        {
                            foreach (var px in suffix.Right.SearchPrefixes())
                            {
                                var start = GetStartState(px.Origin);
                                var r = CreateReductionRule(p, false).WithNext(state).Push(start);
                                state.AddTransition(px, r);
                            }
                        }
                        else if (!differs)
                        {
                            continue;
                        }
                    }
                }
            }
            return s;
        }

        /// <summary>
        /// Start branches on the prefixes, pushing the start of each prefix's OriginParent.
        /// MinimumCount below 1 adds a skip to stop, and MaximumCount above 1 lets stop loop on the
        /// same prefixes. E.g. 0..1 gives a skip from start and a stop that only pops, while 1..3
        /// forces one match and then allows repeats.
        /// </summary>
        ParsingState GenerateMultiplicity(Multiplicity p)
        {
            var start = CreateStartState(p);
            var stop = CreateStopState(p);

            AddPrefixTransitions(p, start, (prefix, rule) => rule.WithNext(stop).Push(GetStartState(prefix.OriginParent)));

            if (p.MinimumCount < 1)
            {
                start.AddTransition(null, CreateReductionRule(p, false).WithNext(stop));
            }

            if (p.MaximumCount > 1)
            {
                AddPrefixTransitions(p, stop, (prefix, rule) =>
                {
                    rule = rule.WithNext(stop).Push(GetStartState(prefix.OriginParent));
                    // After-actions run on each repetition as well as on the final pop.
                    rule = rule.WithActions(p.ActionsAfter);
                    return rule;
                });
            }

            stop.AddTransition(null, CreateReductionRule(p, false).Pop().WithActions(p.ActionsAfter));
            return start;
        }

        /// <summary>
        /// One transition per prefix pushes the start of that prefix's OriginParent and continues
        /// at inter, which pops; no empty branch is added here.
        /// </summary>
        ParsingState GenerateAlternative(Alternative p)
        {
            var start = CreateStartState(p);
            var inter = CreateIntermediateState(p);

            foreach (var prefix in p.SearchPrefixes())
            {
                var s = GetStartState(prefix.OriginParent);
                var rule = CreateReductionRule(p, false).WithNext(inter).Push(s).WithActions(p.ActionsBefore);
                start.AddTransition(prefix, rule);
            }

            inter.AddTransition(null, CreateReductionRule(p, false).Pop().WithActions(p.ActionsAfter));

            return start;
        }

        /// <summary>
        /// Start reaches inter through Left and inter reaches stop through Right, each with a skip
        /// when that side can be empty; only the skip past Right is marked with WithEmptyResult.
        /// </summary>
        ParsingState GenerateSequence(Sequence p)
        {
            var start = CreateStartState(p);
            var inter = CreateIntermediateState(p);
            var stop = CreateStopState(p);
            var sleft = GetStartState(p.Left);
            var sright = GetStartState(p.Right);

            start.AddTransitions(p.Left, false, (r) => r.WithNext(inter).Push(sleft).WithActions(p.ActionsBefore));
            if (p.Left.CanBeEmpty)
            {
                start.AddTransition(null, CreateReductionRule(p, false).WithNext(inter).WithActions(p.ActionsBefore));
            }

            inter.AddTransitions(p.Right, false, (r) => r.WithNext(stop).Push(sright).WithActions(p.ActionsAfter));
            if (p.Right.CanBeEmpty)
            {
                inter.AddTransition(null, CreateReductionRule(p, false).WithNext(stop).WithActions(p.ActionsAfter).WithEmptyResult());
            }

            // final
            stop.AddTransition(null, CreateReductionRule(p, false).Pop());

            return start;
        }

        /// <summary>
        /// Returns a new rule on each call, so every transition gets its own rule object.
        /// </summary>
        ProductionReductionRule CreateReductionRule(Production p, bool eat)
        {
            return new ProductionReductionRule(p, eat);
        }

        /// <summary>
        /// Adds one transition per prefix. ExternalPrefix transitions are also added to an
        /// intermediate state created on first need, and one DispatcherPrefix over all their class
        /// types leads from s to that state. Two external prefixes with the same ClassType make
        /// Dictionary.Add throw ArgumentException.
        /// </summary>
        void AddPrefixTransitions(Production p, ParsingState s, Func<Prefix, ProductionReductionRule, ProductionReductionRule> setup)
        {
            ParsingState inter = null;
            Dictionary<Type, Prefix> so = null;

            foreach (var prefix in ValidatePrefixes(p))
            {
                var rule = setup(prefix, CreateReductionRule(p, false));

                if (prefix is ExternalPrefix)
                {
                    var ext = (ExternalPrefix)prefix;
                    inter = inter ?? CreateIntermediateState(p);
                    so = so ?? new Dictionary<Type, Prefix>();
                    so.Add(ext.ClassType, ext);

                    inter.AddTransition(prefix, rule);
                }

                s.AddTransition(prefix, rule);
            }

            if (so != null)
            {
                var prefix = new DispatcherPrefix(so.Keys);
                s.AddTransition(prefix, CreateReductionRule(p, false).WithSyntaxType(prefix.PredicateTypes).WithNext(inter));
            }
        }

        /// <summary>
        /// Erzeuge den Zustand für die angegebene Produktion
        /// </summary>
        /// <remarks>
        /// Grundsätzlich wird jede (Unter)produktion realisiert, sodass Unterproduktionen,
        /// mehrfach verwendet, jedes Mal neu realisiert werden. Zur Vermeidung werden an
        /// dieser Stelle die in der Tabelle gesammelten Unterdefinitionen verwaltet. Eine
        /// bereits abgebildete (Unter)produktion führt sofort zum Eintrag in der Realisierung
        /// dieser Produktion.
        /// </remarks>
        /// <returns>für diese Produktion generierter Unterzustand</returns>
        /// <param name="p">das Abbild dieser Produktion wird erzeugt</param>
        ProductionStates CreateProductionStates(Production p)
        {
            // Creates the entry on first request; states are generated only while Start is still
            // unset.
            if (!_map.TryGetValue(p, out var states))
            {
                states = new ProductionStates(p);
                _map.Add(p, states);
            }

            if (states.Start == null)
            {
                GenerateProduction(p);
                Debug.Assert(states.Start != null);
            }
            return states;
        }

        ParsingState GetStartState(Production p)
        {
            var states = CreateProductionStates(p);
            return states.Start;
        }

        /// <summary>
        /// Erzeuge einen neuen Abbildzustand zu der angegebenen Produktion.
        /// </summary>
        ParsingState CreateState(Production p)
        {
            // A state's number equals its index in _states.
            var ns = new ParsingState(this, _states.Count, p);
            _states.Add(ns);
            return ns;
        }

        ParsingState CreateInitialState(Production p)
        {
            if (p == null)
                throw new ArgumentNullException();

            var states = _map[p];
            return states.Initial = CreateState(p);
        }

        /// <summary>
        /// Erzeuge den für die angegebene Produktion eindeutigen Startzustand einer Produktion.
        /// </summary>
        /// <param name="p">für diese Produktion wird der Startzustand erzeugt</param>
        /// <returns>neuer Startzustand</returns>
        ParsingState CreateStartState(Production p)
        {
            if (p == null)
                throw new ArgumentNullException();

            // Indexing _map throws KeyNotFoundException unless CreateProductionStates has already
            // made the entry, as the other state creators also require.
            var states = _map[p];

            states.Start = CreateState(p);

            return states.Start;
        }

        ParsingState CreateStopState(Production p)
        {
            var states = _map[p];
            return states.Stop = CreateState(p);
        }

        ParsingState CreateFinalState(Production p)
        {
            var states = _map[p];
            return states.Final = CreateState(p);
        }

        /// <summary>
        /// The new state is also recorded in the production's list of intermediate states.
        /// </summary>
        internal ParsingState CreateIntermediateState(Production p)
        {
            var ns = CreateState(p);
            _map[p].AddIntermediate(ns);
            return ns;
        }

        /// <summary>
        /// Throws InaccesibleProductionException when p yields no prefixes; SearchPrefixes is
        /// called again for the returned sequence.
        /// </summary>
        IEnumerable<Prefix> ValidatePrefixes(Production p)
        {
            if (!p.SearchPrefixes().Any())
            {
                throw new InaccesibleProductionException(
                    "no prefixes for production " +
                    p.ToText().Quote() +
                    " [" +
                    p +
                    "].");
            }

            return p.SearchPrefixes();
        }
    }
}
