/*
 * Base for repeated productions, each with a minimum and a maximum count.
 */
#region using


using Common.Tokenization;

#endregion

namespace Common.ParserFramework.Syntax.Productions {
	internal abstract class Multiplicity : DerivedProduction {

		public abstract int MinimumCount { get; }
		public abstract int MaximumCount { get; }

		public Multiplicity(Production inner) {
			Inner = inner;
		}

		internal override bool IsOptional(OptionalSearch search) {
			// A minimum of zero makes it optional by itself; otherwise it is exactly as optional
			// as its inner production.
			return 0 == MinimumCount || Inner.IsOptional(search);
		}

		internal override void SearchPrefixes(PrefixSearch search) {
			// Its prefixes are those of the inner production.
			search.AddPrefixes(this, Inner);
		}

	} // klass

} // ns
