using Common.Tokenization;
using System.Collections.Generic;

namespace Common.ParserFramework.Syntax.Productions
{
	/// <summary>
	/// A derived production rule encapsulates a production that is generalized
	/// from a basic type. It therefore forwards all the relevant information
	/// from the inner production.
	/// </summary>
	public abstract class DerivedProduction : Production
	{
		/// <summary>
		/// Gets the decorated inner production.
		/// </summary>
		public Production Inner
		{
			get;
			protected set;
		}

		//
		// Overridden.
		//
		public override IEnumerable<Production> Elements { get { yield return Inner; } }

		/// <summary>
		/// Not used.
		/// This can be overriden to create an instance of a derived production
		/// type given an inner production.
		/// </summary>
		protected DerivedProduction()
		{
		}

		//
		// Overridden.
		//
		internal override void ResolveReferences(ReductionStack s)
		{
			if (Inner != null)
			{
				Inner.ResolveReferences(s);
			}
		}

		//
		// Overridden.
		//
		internal override void SearchPrefixes(PrefixSearch search)
		{
			// The inner production's prefixes are reported under this wrapper.
			search.AddPrefixes(this, Inner);
		}

		//
		// Overridden.
		//
		internal override void SearchSuffixes(SuffixSearch search)
		{
			Inner.SearchSuffixes( search );
		}

		//
		// Overridden.
		//
		internal override bool IsOptional(OptionalSearch search)
		{
			// Grammars can be recursive. A production already visited counts as not empty here,
			// which ends the cycle instead of recursing forever.
			if (search.Visited.Contains(this))
				return false;

			search.Visited.Add(this);

			return Inner.IsOptional(search);
		}

		//
		// Overridden.
		//
		internal override void WriteTo(TokenWriter writer)
		{
			Inner.WriteTo(writer);
		}
	}
}
