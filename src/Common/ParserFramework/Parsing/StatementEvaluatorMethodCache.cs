/*
 * Caches field-or-property lookups by the type's full name and member name under a lock, so
 * concurrent evaluators share one table. Names match case-sensitively, and a miss is stored as
 * null, so a repeated lookup of an absent member also skips reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Common.ParserFramework.Parsing {

    internal static class StatementEvaluatorMethodCache {
        private static readonly object _syncroot = new object();
        private static readonly Dictionary<string, FieldOrPropertyMember> _datamembers = new Dictionary<string, FieldOrPropertyMember>();

        public static FieldOrPropertyMember GetDataMember(Type targetype, string name) {
            var ckey = targetype.FullName + ":data-member:" + name;

            FieldOrPropertyMember result;

            lock (_syncroot) {
                if (!_datamembers.TryGetValue(ckey, out result)) {
                    result = targetype.GetDataMembers().Where(e => e.Name.Equals(name)).FirstOrDefault();
                    _datamembers.Add(ckey, result);
                }
            }

            return result;
        }
    }
}
