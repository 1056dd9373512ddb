/*
 * Instruction that parses any tokens into a new instance and does nothing when executed.
 */
using DORLERIA.Shell.Abstract;
using DORLERIA.Shell.Attributes;
using System.Collections.Generic;

namespace DORLERIA.Shell.Model
{
    internal class NoOperationModel : InstructionModel
    {
        public static NoOperationModel Parse(IEnumerable<string> tokens)
            => new NoOperationModel();

        public override void Execute(IInstructionContext ic)
        {
        }
    }
}
