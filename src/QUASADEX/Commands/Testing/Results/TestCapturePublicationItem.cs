/*
 * Result collection subtype differing only by its own serialization syntax identifier.
 */
using QUASADEX.Attributes;

namespace QUASADEX.Commands.Testing.Results
	{

	[ SerializationSyntax (SyntaxIdentifier.TestCapturePublicationItem) ]

	public class TestCapturePublicationItem : TestResultCollection
		{
		}
	}
