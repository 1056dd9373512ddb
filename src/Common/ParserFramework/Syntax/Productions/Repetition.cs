/*
 * Zero-or-more repetition of one production, printed inside braces.
 */
#region using


using Common.ParserFramework.Syntax.Suffixes;
using Common.Tokenization;

#endregion

namespace Common.ParserFramework.Syntax.Productions {
	internal class Repetition : Multiplicity {

		public Repetition(Production inner) :
			base(inner) {
		}

		public override int MinimumCount {
			get {
				return 0;
			}
		}

		public override int MaximumCount {
			get {
				// int.MaxValue means no upper limit on the count.
				return int.MaxValue;
			}
		}

		internal override void WriteTo(TokenWriter writer) {
			writer.Write("{ ");
			base.WriteTo(writer);
			writer.Write(" }");
		}

		internal override void SearchSuffixes(SuffixSearch search) {
			// Suffixes are first collected from the inner production into a separate search. Those
			// with no Right are wrapped in an ExtensionSuffix carrying the same Definition; all
			// others pass through unchanged.
			var innersearch = new SuffixSearch();
			base.SearchSuffixes(innersearch);

			foreach (var suffix in innersearch.Suffixes) {
				if (null == suffix.Right) {
					search.AddSuffix(new ExtensionSuffix(suffix, suffix.Definition));
				} else {
					search.AddSuffix(suffix);
				}
			}

		}

	} // class

} // ns
