/*
 * Task specifier whose grammar reads a single label into Argument.
 */
using Common;

namespace QUASADEX.Commands.Task.Parameters
	{

	[ SyntaxSpecification (
		"\r\n" +
		"        LabelSyntax . Argument = $ .\r\n" +
		"    ") ]

	public class TaskSpecifier
		{
		public object Argument;
		}
	}
