/*
 * Tracks, for one syntax class, how parsing of its prefix production went, and loads its prefix
 * and suffix rule collections lazily from the owning ProductionCache. The first prefix parsing
 * failure moves the state from initial to parsingerror and asks the caller to retry. A failure in
 * any other state logs a warning and marks the class failed. Success stores the Production and
 * marks the class ready, and a missing syntax is recorded as notpresent.
 */
using System;

using Common.ParserFramework.Parsing;
using Common.ParserFramework.Syntax;

namespace Common.ParserFramework.Cache
{
    internal class ClassProductions
    {
        /// <summary>
        /// Lazy means the parent's loader runs only when the property is first read, not when the
        /// object is built.
        /// </summary>
        readonly Lazy<ReductionRuleCollection> _suffixrules;
        readonly Lazy<ReductionRuleCollection> _prefixrules;

        public Type ClassType { get; }
        public bool IsInitial => _state == State.initial;
        /// <summary>
        /// True only after the first failure; moving to failed, ready or notpresent clears it.
        /// </summary>
        public bool RetryNeeded => _state == State.parsingerror;
        public int RetryCount { get; private set; }
        public Production Production { get; private set; }
        public ReductionRuleCollection SelectionRules { get; set; }
        public ReductionRuleCollection PrefixRules => _prefixrules.Value;
        public ReductionRuleCollection SuffixRules => _suffixrules.Value;
        public bool AreSuffixRulesLoaded { get; set; }
        protected ProductionCache Parent { get; }

        private enum State
        {
            initial,
            parsingerror,
            failed,
            notpresent,
            ready,
        }

        private State _state = State.initial;

        public ClassProductions(ProductionCache parent, Type type)
        {
            Parent = parent;
            ClassType = type;
            _prefixrules = new Lazy<ReductionRuleCollection>(() => Parent.LoadPrefixRules(this));
            _suffixrules = new Lazy<ReductionRuleCollection>(() => Parent.LoadSuffixRules(this));
        }

        protected void Warning(string message)
        {
            Log.Warning("{0}", message);
        }
        /// <summary>
        /// Returns true, and counts a retry, only when the state is still initial. From any other
        /// state, including the state after a retry, it logs the exception summary, marks the class
        /// failed and returns false.
        /// </summary>
        public bool PrefixParsingFailed(Exception ex)
        {
            if (_state == State.initial)
            {
                RetryCount++;
                SetState(State.parsingerror);
                return true;
            }
            else
            {
                Common.Log.Warning("E2216-19: parsing class production [" + ClassType.Name + "] failed:\n" + ex.ToSummaryString());
                SetState(State.failed);
                return false;
            }
        }

        public void PrefixParsingSucceeded(Production p)
        {
            Production = p;
            SetState(State.ready);
        }

        public void SetSyntaxNotPresent()
        {
            SetState(State.notpresent);
        }

        void SetState(State state)
        {
            if (_state == state) return;
            _state = state;
        }
    }
}
