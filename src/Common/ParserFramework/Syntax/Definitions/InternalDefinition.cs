/*
 * Definition whose surrounding actions come from the delimiters of its outer production.
 */
#region using

using System.Collections.Generic;
using System.Linq;

using Common.ParserFramework.Syntax.Productions;
using Common.Tokenization;

#endregion

namespace Common.ParserFramework.Syntax.Definitions {
	internal class InternalDefinition : Definition {

		public override IEnumerable<RuleAction> ActionsBefore {
			get {
				// Actions after the outer Start come first, followed by this definition's own
				// ActionsAfter.
				return _outer.Start.ActionsAfter.Concat(base.ActionsAfter);
			}
		}

		public override IEnumerable<RuleAction> ActionsAfter {
			get {
				// Only the actions before the outer Stop; the base ActionsAfter is not added here.
				return _outer.Stop.ActionsBefore;
			}
		}

		public InternalDefinition(DefinitionReference defref) : 
			base(defref) {
		}

	} // class

} // ns
