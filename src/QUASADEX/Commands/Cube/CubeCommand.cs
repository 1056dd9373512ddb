/*
 * Abstract root of the cube commands, grouped under "General" in help.
 */
using QUASADEX;
using QUASADEX.Attributes;

namespace QUASADEX.Commands.Cube
{
    [HelpGroup("General")]
    public abstract class CubeCommand : ICommandBase
    {
        protected CubeCommand()
        {
        }
    }
}
