/*
 * A shell instruction, executed asynchronously against an instruction context.
 */
using System.Threading.Tasks;

namespace DORLERIA.Shell.Abstract
{
    public interface IInstruction
    {
        Task ExecuteAsync(IInstructionContext ic);
    }
}
