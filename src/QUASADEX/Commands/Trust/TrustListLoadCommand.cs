/*
 * Load command whose grammar reads one general string into Source.
 */
using Common;

namespace QUASADEX.Commands.Trust
	{

	[ SyntaxSpecification (
		"\r\n" +
		"        general-string . Source = MakeString($) .\r\n" +
		"    ") ]
	public class TrustListLoadCommand : TrustCommand, ICommandBase
		{
		public object Source;
		}
	}
