/*
 * Two plain data holders: parameters carry command text or an instruction with no-throw and
 * want-output flags, and results carry content, an error and a session-terminated flag.
 */
using DORLERIA.Shell.Abstract;

namespace DORLERIA.Shell.Data
{
    public class ShellCommandParameters
    {
        public string CommandText;

        public IInstruction Instruction;

        public bool NoThrow;

        public bool WantOutput;
    }

    public class ShellCommandResult
    {
        public string Content;

        public System.Exception Error;

        public bool SessionTerminated;
    }
}
