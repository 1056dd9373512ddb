/*
 * Declares a security command whose only parsed input is the target access control list, given
 * either as a specifier or as an identifier.
 */
using QUASADEX.Commands;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Identity.Locators;

using Common;

namespace QUASADEX.Commands.Security
{
	/// <summary>
	/// Both alternatives write Specifier, so it holds either a parsed AccessControlSpecifier or the
	/// result of Translate.
	/// </summary>
	[SyntaxSpecification(@"
        (
            AccessControlSpecifier . Specifier = $ .
        |
            identifier-with-suffix . Specifier = Translate($) .
        )

    ")]

	public class AccessControlDefineCommand : SecurityCommand, ICommandWithResult
	{

        /// <summary>
        /// The target access control list.
        /// </summary>
        public object Specifier;

	}

}
