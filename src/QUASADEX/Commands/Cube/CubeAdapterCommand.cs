/*
 * Abstract base class for cube adapter commands; it adds nothing to CubeNetworkCommand.
 */
namespace QUASADEX.Commands.Cube
{
    public abstract class CubeAdapterCommand : CubeNetworkCommand
    {
        protected CubeAdapterCommand()
        {
        }
    }
}
