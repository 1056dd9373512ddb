/*
 * Pairs a parse result with the positions where it was found.
 */
#region Using Directives

using System.Linq;

#endregion

namespace Common.ParserFramework.Results {
	public class TokenResult {

		public readonly object Result;
		public TokenResultPosition[] Positions;

		public TokenResult(object result) {
			Result = result;
			// Starts as an empty array, so AddPosition and ToString never see null.
			Positions = new TokenResultPosition[0];
		}

		public void AddPosition(TokenResultPosition position) {
			// Each add copies the whole array and appends one element.
			Positions = Positions.Concat(new[] { position }).ToArray();
		}

		public override string ToString() {
			return GetType().Name
				+ "("
				+ Result.GetType().Name + ", "
				+ Positions.ToSeparatorList()
				+ ")";
		}

	} // class

} // ns
