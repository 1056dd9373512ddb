using BRIVOTEC.Utilities.Abstract;

namespace BRIVOTEC.Utilities.Commands
{
    /// <summary>
    /// Registers the "bind" adapter command.
    /// </summary>
    [AdapterCommand("bind")]
    class BindInstruction : Instruction
    {
    }
}
