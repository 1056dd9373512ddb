/*
 * Models a choice between productions and keeps it flat. Combine splices the branches of any
 * Alternative operand into one array, so that "a | b" combined with "c" gives [a, b, c] rather
 * than a nested choice. Resolving references and searching suffixes pass through every branch.
 * Prefixes of each branch are credited to this alternative. It counts as optional when any branch
 * can match empty, and its text joins the branches with " | ".
 */
using System.Linq;
using System.Collections.Generic;
using Common.Tokenization;

namespace Common.ParserFramework.Syntax.Productions
{
	class Alternative : Production
	{
		public Production[] Alternatives
		{
			get;
			private set;
		}

		public override IEnumerable<Production> Elements
		{
			get
			{
				return Alternatives;
			}
		}

		private Alternative(IEnumerable<Production> alternatives)
		{
			Alternatives = alternatives.ToArray();
		}

		public static Alternative FromExtensions(IEnumerable<Extension> list)
		{
			return new Alternative(list);
		}

		public static Alternative Combine(Production left, Production right)
		{

			IEnumerable<Production> list = new Production[0];

			list = Append(list, left);
			list = Append(list, right);

			return new Alternative(list);
		}

		private static IEnumerable<Production> Append(IEnumerable<Production> list, Production p)
		{
			// Only one level is spliced: an Alternative operand contributes its own array, and any
			// other production becomes a one-element array.
			Production[] target = (p is Alternative) ? ((Alternative)p).Alternatives : new Production[] { p };

			return list.Concat(target);
		}

		internal override void ResolveReferences(ReductionStack s)
		{
			foreach (Production alt in Alternatives)
				alt.ResolveReferences(s);
		}

		internal override bool IsOptional(OptionalSearch search)
		{
			// With no branches, Any returns false, so an empty alternative is not optional.
			return Elements.Any(e => e.IsOptional(search));
		}

		internal override void SearchPrefixes(PrefixSearch search)
		{
			foreach (Production alt in Alternatives)
			{
				search.AddPrefixes(this, alt);
			}
		}

		internal override void SearchSuffixes(SuffixSearch search)
		{
			foreach (Production alt in Alternatives)
			{
				alt.SearchSuffixes( search );
			}
		}

		internal override void WriteTo(TokenWriter writer)
		{
			bool first = true;

			foreach (Production alt in Alternatives)
			{
				if (first)
					first = false;
				else
					writer.Write(" | ");

				alt.WriteTo(writer);
			}
		}
	}
}
