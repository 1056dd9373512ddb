/*
 * Storage command whose grammar reads one expression into Contingent, and which lists the
 * publication, content and result interfaces.
 */
using Common;
using QUASADEX.Interfaces;

namespace QUASADEX.Commands.Storage
	{

	[ SyntaxSpecification (
		"\r\n" +
		"        ExpressionSyntax . Contingent = $ .\r\n" +
		"    ") ]

	public class ContingentManifestSearchCommand : StorageCommand, ICommandWithPublicationResult, ICommandWithContentResult, ICommandWithResult, ICommandBase
		{
		public object Contingent;
		}
	}
