/*
 * Definition standing for a syntax given by another class: its prefix is an ExternalPrefix, it
 * adds no suffixes, it is never optional, and it prints as the class name in brackets.
 */
#region using

using System;

using Common.ParserFramework.Syntax.Prefixes;
using Common.ParserFramework.Syntax.Productions;

#endregion

namespace Common.ParserFramework.Syntax.Definitions {
	internal class ExternalDefinition : Definition {

		internal override void SearchPrefixes(PrefixSearch search) {
			search.AddPrefix(new ExternalPrefix(this));
		}

		internal override void SearchSuffixes(SuffixSearch search) {
		}

		internal override bool IsOptional(OptionalSearch search) {
			return false;
		}

		internal override void WriteTo(Tokenization.TokenWriter writer) {
			writer.Write("[" + ClassType.Name + "]");
		}

		public ExternalDefinition(Type type) : 
			base(type) {
		}

		public ExternalDefinition(string partialname) : this(ResolveTypeName(partialname)) {
		}

		static Type ResolveTypeName(string partialname) {
			Type type;

			// Tries the partial name with no type list first, then against the production cache's
			// types; if both fail it throws ArgumentException.
			if (!PartialTypeResolver.TryResolve(partialname, null, out type)) {
				if (!PartialTypeResolver.TryResolve(partialname, ProductionCache.Instance.Types, out type)) {
					throw new ArgumentException("E2622-12: syntax parser definition "
						+ partialname.Quote()
						+ " was not found.");
				}
			}

			return type;
		}

	} // class

} // ns
