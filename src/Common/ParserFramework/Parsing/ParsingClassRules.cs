/*
 * Defines the rule sources the parser consults for a syntax class. The prefix and suffix variants
 * differ only in the tag shown by ToString, and they hand rule selection to their table rule
 * collection. SelectClassRule always yields one SelectClassReductionRule instead. It matches names
 * against the parent cache's dictionary, limited either to the non-abstract types assignable to a
 * base type or to types covered by a TypeCollection.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Common.ParserFramework.Abstract;
using Common.Tokens;

namespace Common.ParserFramework.Parsing
{
    internal abstract class ParsingClassRules : ClassRules
    {
        protected abstract string Tag { get; }
        public Type ClassType { get; }
        public TableRuleCollection TableRules { get; }
        public ITable Table => TableRules.Table;

        public ParsingClassRules(Type classtype, TableRuleCollection tablerules)
        {
            ClassType = classtype;
            TableRules = tablerules;
        }

        /// <summary>
        /// Example: prefix rules for class Foo print as PREFIX(Foo).
        /// </summary>
        public override string ToString()
        {
            return Tag + "(" + ClassType.Name + ")";
        }

        public override IEnumerable<ReductionRule> Select(ReductionStack stack, object lookahead)
        {
            // The table rules choose candidate reductions from the stack state and the lookahead.
            return TableRules.Select(stack, lookahead);
        }
    }

    internal class PrefixParsingClassRules : ParsingClassRules
    {
        protected override string Tag => "PREFIX";

        public PrefixParsingClassRules(Type classtype, TableRuleCollection tablerules)
            : base(classtype, tablerules)
        {
        }
    }


    internal class SelectClassRule : ClassRules
    {
        public Type BaseType { get; private set; }
        public ProductionCache Parent { get; }
        /// <summary>
        /// Default filter TryMatch uses when no selector is passed in.
        /// </summary>
        private readonly TypeSelector _selector = null;

        /// <summary>
        /// Leaves BaseType and the selector unset; the public constructors chain to it through
        /// this(parent).
        /// </summary>
        protected SelectClassRule(ProductionCache parent)
        {
            Parent = parent;
        }

        public SelectClassRule(ProductionCache parent, Type abstractype)
            : this(parent)
        {
            BaseType = abstractype;
            // The candidate set is computed once, here, from the dictionary's types: every
            // non-abstract type assignable to the given type.
            var temp1 = Parent.Dictionary.Types.Where(t => abstractype.IsAssignableFrom(t));
            var temp2 = temp1.Where(t => !t.IsAbstract);
            var set = new HashSet<Type>();
            foreach (var i in temp2)
            {
                set.Add(i);
            }
            _selector = t => set.Contains(t);
        }

        public SelectClassRule(ProductionCache parent, TypeCollection types)
            : this(parent)
        {
            // BaseType here is the runtime type of the collection object itself, so ToString shows
            // the collection's type name.
            BaseType = types.GetType();
            // Membership is checked against the collection each time the selector runs.
            _selector = t => IsContainedInCollection(types, t);
        }

        public override string ToString()
        {
            return "select(" + BaseType.Name + ")";
        }

        /// <summary>
        /// Every stack and lookahead get the same single selection rule, and that rule drives the
        /// matching.
        /// </summary>
        public override IEnumerable<ReductionRule> Select(
                ReductionStack stack, object lookahead)
        {
            yield return new SelectClassReductionRule();
        }

        public Commands.CommandSelection TryMatch(
                IEnumerable<Token> names, TypeSelector selector = null)
        {
            // Only the token values are matched, and an explicit selector replaces the default
            // one.
            return Parent.Dictionary.Select(names.Select(t => t.Value), selector ?? _selector);
        }

        /// <summary>
        /// Abstract types never match. Otherwise the type and each of its base classes are checked
        /// against the collection. Interfaces are checked only on the starting type, but
        /// GetInterfaces there also lists interfaces inherited from base classes. Example: for C
        /// deriving from B, the checks run on C, its interfaces, then B, then object.
        /// </summary>
        bool IsContainedInCollection(TypeCollection collection, Type type)
        {
            bool recurse = true;
            if (!type.IsAbstract)
            {
                for (; null != type; type = type.BaseType)
                {
                    if (collection.Contains(type))
                    {
                        return true;
                    }
                    if (recurse)
                    {
                        recurse = false;
                        if (type.GetInterfaces().Any(u => collection.Contains(u)))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
    }

    internal class SuffixParsingClassRules : ParsingClassRules
    {
        protected override string Tag => "SUFFIX";

        public SuffixParsingClassRules(Type classtype, TableRuleCollection tablerules)
            : base(classtype, tablerules)
        {
        }
    }
}
