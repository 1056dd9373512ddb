/*
 * Result collection subtype set apart only by its class-level serialization identifier.
 */
using QUASADEX.Attributes;

namespace QUASADEX.Commands.Testing.Results
	{

	[ SerializationSyntax (SyntaxIdentifier.TestClassResultItem) ]

	public class TestClassResultItem : TestResultCollection
		{
		}
	}
