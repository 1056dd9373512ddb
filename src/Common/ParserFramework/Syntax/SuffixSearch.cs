/*
 * Gathers the suffixes found during a production walk. A Sequence is recorded as an
 * ExtensionSuffix built from it, other suffixes are stored as given, and duplicates are kept in
 * order of addition.
 */
using System.Collections.Generic;
using Common.ParserFramework.Syntax.Productions;
using Common.ParserFramework.Syntax.Suffixes;

namespace Common.ParserFramework.Syntax
{
	internal class SuffixSearch
	{
		public IEnumerable<Suffix> Suffixes
		{
			get
			{
				return _suffixes;
			}
		}

		public void AddSuffix(Sequence sequence)
		{
			_suffixes.Add(new ExtensionSuffix(sequence));
		}

		public void AddSuffix(Suffix suffix)
		{
			_suffixes.Add(suffix);
		}

		private List<Suffix> _suffixes = new List<Suffix>();
	}
}
