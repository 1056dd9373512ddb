/*
 * Names a publication in one of three ways: a number converted with MakeLong, a translated
 * identifier, or a FROM command with a publication result, optionally in parentheses. Whichever
 * branch matches fills Argument.
 */
using QUASADEX.Attributes;
using QUASADEX.Language.Syntax;
using QUASADEX.Serialization;
using Common;

namespace QUASADEX.Commands.Publication
	{
	/// <summary>
	/// Specifies the constructial specifier.
	/// </summary>
	[SyntaxSpecification(@"
        (
            number . Argument = MakeLong($) .
        |
            identifier-with-suffix . Argument = Translate($) .
        |
            FROM
            (
                ICommandWithPublicationResult . Argument = $ .
            |
                '(' ICommandWithPublicationResult . Argument = $ . ')'
            )
        )
    ")]
	public class PublicationSpecifier
		{
		public object Argument;
		}
	}
