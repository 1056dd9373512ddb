/*
 * Abstract test filter base holding one optional string Argument, null by default.
 */
namespace QUASADEX.Commands.Testing.Abstract
	{
	public abstract class TestFilter
		{
		public string Argument = null;
		}
	}
