/*
 * Five concrete status filters share the abstract TestStatusFilter base and carry no data; they
 * differ only by type, and their inherited Argument stays null unless assigned.
 */
using Common;
using Cf = QUASADEX;

namespace QUASADEX.Commands.Testing.Filters
	{
	public abstract class TestStatusFilter : Abstract.TestFilter
		{
		}

	[ SyntaxSpecification ]
	public class TestConclusiveFilter : TestStatusFilter
		{
		}

	[ SyntaxSpecification ]
	public class TestPendingFilter : TestStatusFilter
		{
		}

	[ SyntaxSpecification ]
	public class TestFailedFilter : TestStatusFilter
		{
		}

	[ SyntaxSpecification ]
	public class TestCompletedFilter : TestStatusFilter
		{
		}

	[ SyntaxSpecification ]
	public class TestHangingFilter : TestStatusFilter
		{
		}
	}
