/*
 * Empty abstract base for catalog anchor commands, adding nothing to ICommandBase.
 */
namespace QUASADEX.Commands.Catalog
{
	public abstract class AnchorCommand : QUASADEX.Commands.ICommandBase
	{
	}
}
