/*
 * Filter whose sole constructor stores the given pattern string in Argument.
 */
using QUASADEX.Commands.Testing.Filters;

namespace QUASADEX.Commands.Testing.Filters
	{
	public class TestWildcardFilter : Abstract.TestFilter
		{
		public TestWildcardFilter (string argument)
			{
			Argument = argument;
			}
		}
	}
