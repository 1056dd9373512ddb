/*
 * Reports one catch-all prefix for itself when prefixes are searched.
 */
namespace Common.ParserFramework.Syntax.Productions
{
	class Empty : Production
	{
		internal override void SearchPrefixes(PrefixSearch search)
		{
			search.AddPrefix(new Prefixes.AllPrefix(this));
		}
	}
}
