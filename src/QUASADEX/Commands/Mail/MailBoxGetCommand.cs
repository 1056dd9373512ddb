/*
 * Declares a mail command with no fields of its own, tagged with an empty syntax attribute, that
 * yields a mail box result.
 */
using Common;

using QUASADEX;
using QUASADEX.Commands.Namespace.Locators;

namespace QUASADEX.Commands.Mail
{
	[SyntaxSpecification]
	/*****************************************************************************************/
	public class MailBoxGetCommand : MailCommand, Interfaces.ICommandWithMailBoxResult
	{}
}
