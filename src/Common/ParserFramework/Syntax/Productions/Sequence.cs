/*
 * Pair of productions read left then right, the building block for longer sequences of
 * productions.
 */
#region using

using System.Collections.Generic;
using System.Linq;

using Common.Tokenization;

#endregion

namespace Common.ParserFramework.Syntax.Productions {

	internal class Sequence : Production {

		public Production Left { get; private set; }
		public Production Right { get; private set; }

		public override IEnumerable<Production> Elements {
			get {
				yield return Left;
				yield return Right;
			}
		}

		public Sequence(Production left, Production right) {
			Left = left;
			Right = right;
		}

		internal override void ResolveReferences(ReductionStack s) {
			Left.ResolveReferences(s);
			Right.ResolveReferences(s);
		}

		internal override bool IsOptional(OptionalSearch search) {
			// Optional only when both parts are optional.
			return Elements.All(e => e.IsOptional(search));
		}

		internal override void SearchPrefixes(PrefixSearch search) {
			search.AddPrefixes(this, Left);
			// Right can begin the sequence only when Left can be empty, so only then are its
			// prefixes added.
			if (Left.CanBeEmpty) {
				search.AddPrefixes(this, Right);
			}
		}

		internal override void SearchSuffixes(SuffixSearch search) {
			// A DefinitionReference on the left isn't searched into: the whole sequence counts as
			// a suffix when that reference is one. Any other left part is searched on its own.
			if (Left is DefinitionReference) {
				if (Left.IsSuffix) {
					search.AddSuffix(this);
				}
			} else {
				Left.SearchSuffixes(search);
			}
		}

		internal override void WriteTo(TokenWriter writer) {
			Left.WriteTo(writer);
			// The two parts are printed separated by one space.
			writer.Write(" ");
			Right.WriteTo(writer);
		}

	} // class

} // ns
