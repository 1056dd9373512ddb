/*
 * Abstract, member-less base type shared by the test capture locators.
 */
namespace QUASADEX.Commands.Testing.Parameters
	{

	public abstract class TestCaptureLocator
		{
		}

	}
