/*
 * Filter with an empty syntax specification, so its Argument stays null.
 */
using Common;
using Cf = QUASADEX;

namespace QUASADEX.Commands.Testing.Filters
	{
	[ SyntaxSpecification ]

	public class TestApplicableFilter : Abstract.TestFilter
		{
		}
	}
