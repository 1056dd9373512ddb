/*
 * Groups the parse states generated for one production: required start and stop states, optional
 * initial and final states, and any intermediate states added while building.
 */
using Common.ParserFramework.Syntax;
using System.Collections.Generic;

namespace Common.ParserFramework.Parsing
{
    internal class ProductionStates
    {
        public Production P { get; private set; }

        public ParsingState Start { get; set; }

        public ParsingState Stop { get; set; }

        public ParsingState Initial { get; set; }

        public ParsingState Final { get; set; }

        private List<ParsingState> _intermediate = new List<ParsingState>();

        public IEnumerable<ParsingState> IntermediateStates => this._intermediate;

        /// <summary>
        /// Yields states in the order Initial, Start, intermediates, Stop, Final, skipping a null
        /// Initial, Stop or Final; Start is yielded even when null.
        /// </summary>
        public IEnumerable<ParsingState> States
        {
            get
            {
                if (this.Initial is object) yield return this.Initial;
                yield return this.Start;
                foreach (var state in this._intermediate)
                {
                    yield return state;
                }
                if (this.Stop is object) yield return this.Stop;
                if (this.Final is object) yield return this.Final;
            }
        }

        public ProductionStates(Production p)
        {
            this.P = p;
        }


        public void AddIntermediate(ParsingState state)
        {
            this._intermediate.Add(state);
        }


        /// <summary>
        /// Reports whether both Start and Stop are set; Initial and Final are optional and are not
        /// checked.
        /// </summary>
        public bool ValidateTop()
        {
            if (this.Start == null)
            {
                return false;
            }
            if (this.Stop == null)
            {
                return false;
            }
            return true;
        }
    }
}
