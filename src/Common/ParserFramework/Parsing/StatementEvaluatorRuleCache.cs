/*
 * Parses each rule action's tokens into a Statement once and reuses it, keyed by the RuleAction's
 * own equality. One parser instance is shared, and the lock serialises both the lookup and the
 * parsing.
 */
using Common.ParserFramework.Actions;
using System;
using System.Collections.Generic;

namespace Common.ParserFramework.Parsing {
    internal static class StatementEvaluatorRuleCache {
        private static readonly object _syncroot = new object();
        private static readonly RuleActionParser _parser = new RuleActionParser();
        private static readonly Dictionary<RuleAction, Statement> _cache = new Dictionary<RuleAction, Statement>();

        /// <summary>
        /// Resolve a rule action 
        /// </summary>
        public static Statement GetStatement(RuleAction ra) {
            Statement result;

            lock (_syncroot) {
                if (!_cache.TryGetValue(ra, out result)) {
                    // A parse error is logged and null is stored for that rule action, so later
                    // calls return null without parsing again.
                    try {
                        result = _parser.Parse(ra.Tokens);
                    }
                    catch (Exception ex) {
                        Log.CreateError()
                           .WithHeader("E3348-14: [StatementEvaluatorRuleCache] failed to parse rule action [" + ex.GetType().Name + "]:")
                           .WithExceptionData(ex).Submit();
                        result = null;
                    }
                    _cache.Add(ra, result);
                }
            }

            return result;
        }
    }
}
