/*
 * Leaf result item: derives from TestResultItem, not from the collection type.
 */
using QUASADEX.Attributes;

namespace QUASADEX.Commands.Testing.Results
	{

	[ SerializationSyntax (SyntaxIdentifier.TestMethodResultItem) ]

	public class TestMethodResultItem : TestResultItem
		{
		}
	}
