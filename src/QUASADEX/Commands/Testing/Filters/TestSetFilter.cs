/*
 * Set filter whose grammar reads one general string into the inherited Argument.
 */
using Common;
using Cf = QUASADEX;

namespace QUASADEX.Commands.Testing.Filters
	{
	[ SyntaxSpecification (
		"\r\n" +
		"        general-string . Argument = $ .\r\n" +
		"    ") ]

	public class TestSetFilter : Abstract.TestFilter
		{
		}
	}
