using BRIVOTEC.Utilities.Abstract;
using System.Threading.Tasks;

namespace BRIVOTEC.Utilities.Commands
{
    /// <summary>
    /// Registers the "bind" adapter command.
    /// </summary>
    [AdapterCommand("bind")]
    class BindInstruction : Instruction
    {
        /// <summary>
        /// The console node is bound to the adapter on first use; reading it binds it now.
        /// </summary>
        protected override Task ExecuteOverride()
        {
            Print($"M4851-06: console node {Context.Node.Address} bound to adapter [{Adapter}].");

            return Task.FromResult(0);
        }
    }
}
