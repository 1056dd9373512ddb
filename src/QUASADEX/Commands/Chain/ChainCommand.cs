/*
 * Empty abstract base for chain commands, grouped under General in help.
 */
namespace QUASADEX.Commands.Chain
{
	[QUASADEX.Attributes.HelpGroupAttribute("General")]
	public abstract class ChainCommand : QUASADEX.Commands.ICommandBase
	{
	}
}
