/*
 * Parses a location URI and an optional PURPOSE string, which the grammar converts with MakeString
 * and appends through the inherited AddPurpose.
 */
using Common;
using QUASADEX.Language.Syntax;

namespace QUASADEX.Commands.Publication.Elements
	{
	/// <summary>
	/// Represents a geographic location element.
	/// </summary>
	[SyntaxSpecification(@"
        general-string . URI = $ .
        [
            PURPOSE general-string . AddPurpose(MakeString($)) .
        ]
    ")]
	public class GeographicLocationElement : NaturalLocationElement
		{
		public string URI;
		}
	}
