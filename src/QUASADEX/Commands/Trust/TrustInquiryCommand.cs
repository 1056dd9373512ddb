/*
 * Inquiry command whose whole grammar is optional, so Argument stays null when no clause is given;
 * otherwise it holds a translated identifier, a string, a number, or a result command after FROM.
 */
using Common;

namespace QUASADEX.Commands.Trust
	{

	[ SyntaxSpecification (
		"\r\n" +
		"        [\r\n" +
		"            identifier-with-suffix . Argument = Translate($) .\r\n" +
		"        |\r\n" +
		"            general-string . Argument = MakeString($) .\r\n" +
		"        |\r\n" +
		"            number . Argument = MakeLong($) .\r\n" +
		"        |\r\n" +
		"            FROM ICommandWithResult . Argument = $ .\r\n" +
		"        ]\r\n" +
		"    ") ]
	public class TrustInquiryCommand : TrustCommand, ICommandBase, QUASADEX.Interfaces.ICommandWithTrustCollectionResult, ICommandWithResult
		{
		public object Argument;
		}
	}
