/*
 * Result collection subtype adding no members or attributes of its own.
 */
namespace QUASADEX.Commands.Testing.Results
	{

	public class TestAssemblyResultItem : TestResultCollection
		{
		}
	}
