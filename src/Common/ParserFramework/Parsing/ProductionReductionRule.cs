/*
 * Immutable description of what a parser transition does: whether it eats the token, which state
 * to move to or push, whether to pop, and its actions, key and syntax type. Each With-style method
 * returns a copy with one change. The syntax type, next state, push state and key may each be set
 * only once along a chain, and a second attempt throws InvalidOperationException.
 */
using Common.ParserFramework.Abstract;
using Common.ParserFramework.Syntax;
using Common.ParserFramework.Syntax.Prefixes;
using Common.Tokens;
using System;
using SC = System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Common.ParserFramework.Parsing
{
    internal sealed class ProductionReductionRule : BaseProductionRule
    {
        #region Ctor

        /// <summary>
        /// Starts with no actions, no target states (reported as -1) and no syntax type; a null
        /// production throws ArgumentNullException.
        /// </summary>
        public ProductionReductionRule(Production p, bool eat)
        {
            if (p == null) throw new System.ArgumentNullException();
            this.Production = p;
            this.Eat = eat;
            this.Actions = new RuleAction[0];
        }

        /// <summary>
        /// Copies every setting so that each derived constructor can change exactly one of them;
        /// the actions sequence object is shared, not duplicated.
        /// </summary>
        private ProductionReductionRule(ProductionReductionRule left)
        {
            this.Production = left.Production;
            this.Eat = left.Eat;
            this._snext = left._snext;
            this._spush = left._spush;
            this.PopCount = left.PopCount;
            this.Actions = left.Actions;
            this.IsEmpty = left.IsEmpty;
            this.Key = left.Key;
            this.SyntaxType = left.SyntaxType;
            this.IsCreate = left.IsCreate;
        }

        /// <summary>
        /// Sets the syntax type once; create marks the rule as creating, which ToString shows as
        /// "create" instead of "syntax[...]".
        /// </summary>
        public ProductionReductionRule(ProductionReductionRule left, TypeCollection syntaxtype, bool create = false) : this(left)
        {
            if (this.SyntaxType != null) throw new InvalidOperationException();
            this.SyntaxType = syntaxtype;
            this.IsCreate = create;
        }


        /// <summary>
        /// push selects which slot receives the state: true fills the push target, false the next
        /// target, and each slot can be filled only once.
        /// </summary>
        public ProductionReductionRule(ProductionReductionRule left, ParsingState s, bool push) : this(left)
        {
            if (push)
            {
                if (this._spush != null) throw new InvalidOperationException();
                this._spush = s;
            }
            else
            {
                if (this._snext != null) throw new InvalidOperationException();
                    this._snext = s;
            }
        }
        private ProductionReductionRule(ProductionReductionRule left, Flag flag) : this(left)
        {
            switch (flag)
            {
                case Flag.pop:
                    // Pop is refused once a next or push target exists; otherwise it sets PopCount
                    // to 1.
                    if (this._snext is object || this._spush is object)
                        throw new InvalidOperationException();
                    this.PopCount = 1;
                    break;
                case Flag.empty:
                    this.IsEmpty = true;
                    break;
                default:
                    throw new NotImplementedException();
            }

        }

        private ProductionReductionRule(ProductionReductionRule left, SC::IEnumerable<RuleAction> actions) : this(left)
        {
            // Concat is lazy and appends, so WithActions(a).WithActions(b) yields a's actions
            // followed by b's.
            this.Actions = this.Actions.Concat(actions);
        }

        private ProductionReductionRule(ProductionReductionRule left, string key) : this(left)
        {
            if (this.Key != null) throw new InvalidOperationException();
            this.Key = key;
        }

        #endregion

        #region Fields

        /// <summary>
        /// Target states are kept as objects, while SNext and SPush expose only their indexes.
        /// </summary>
        public readonly ParsingState? _snext;
        public readonly ParsingState? _spush;

        #endregion


        #region Properties

        /// <summary>
        /// Gets the production.
        /// </summary>
        public Production Production { get; }

        public override bool Eat { get; }

        /// <summary>
        /// A value of -1 means there is no target.
        /// </summary>
        public override int SNext => this._snext == null ? -1 : this._snext.Index;

        public override int SPush => this._spush == null ? -1 : this._spush.Index;

        public override int PopCount { get; }

        public override SC::IEnumerable<RuleAction>? Actions { get; }

        public override bool IsEmpty { get; }

        public override TypeCollection? SyntaxType { get; }

        public override bool IsCreate { get; }

        #endregion




        #region Methods

        private enum Flag
        {
            pop,
            empty,
        }


        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("[");
            if (this.Eat) sb.Append(" eat");
            // Builds a compact flag list; e.g. an eating rule that pushes state 7 prints "[ eat
            // push 7 ]".
            if (this.SNext > 0) sb.Append(" move " + SNext.ToString());
            if (this.SPush > 0) sb.Append(" push " + SPush.ToString());
            if (this.PopCount != 0) sb.Append(" pop");
            if (this.IsCreate) sb.Append(" create"); else if (this.SyntaxType is object) sb.Append(" syntax[" + this.SyntaxType + "]");
            if (this.HasActions) sb.Append(" actions");
            sb.Append(" ]");
            return sb.ToString();
        }

        #endregion



        /// <summary>
        /// False both when Actions is null and when it is empty.
        /// </summary>
        public bool HasActions => this.Actions is object && this.Actions.Any();


        /// <summary>
        /// WithNext sets the state moved to and Push sets the state pushed; the receiver itself is
        /// left unchanged.
        /// </summary>
        public ProductionReductionRule WithNext(ParsingState next)
        {
            return new ProductionReductionRule(this, next, false);
        }

        public ProductionReductionRule Push(ParsingState push)
        {
            return new ProductionReductionRule(this, push, true);
        }

        public ProductionReductionRule Pop()
        {
            return new ProductionReductionRule(this, Flag.pop);
        }

        public ProductionReductionRule WithActions(SC::IEnumerable<RuleAction> actions)
        {
            return new ProductionReductionRule(this, actions);
        }

        public ProductionReductionRule WithKey(string key)
        {
            return new ProductionReductionRule(this, key);
        }

        public ProductionReductionRule WithEmptyResult()
        {
            return new ProductionReductionRule(this, Flag.empty);
        }

        /// <summary>
        /// Wraps a single type in a TypeCollection; Create does the same but also marks the rule as
        /// creating.
        /// </summary>
        public ProductionReductionRule WithSyntaxType(System.Type type)
        {
            return new ProductionReductionRule(this, new TypeCollection(new[] { type }), false);
        }

        public ProductionReductionRule WithSyntaxType(TypeCollection predicate)
        {
            return new ProductionReductionRule(this, predicate, false);
        }

        public ProductionReductionRule Create(System.Type type)
        {
            return new ProductionReductionRule(this, new TypeCollection(new[] { type }), true);
        }
    }
}
