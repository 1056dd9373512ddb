/*
 * Clear settings: a filter array plus two flags that both default to true.
 */
using QUASADEX.Commands.Testing.Abstract;

namespace QUASADEX.Commands.Testing.Parameters
	{

	public class TestClearParameters
		{
		public TestFilter [] Filters;
		public bool ResetResults = true;
		public bool PropagateToCapture = true;
		}
	}
