using System;

namespace DORLERIA.Shell.Abstract
{
    /// <summary>
    /// An instruction context that its creator disposes when the instructions are done.
    /// </summary>
    public interface IInstructionContextHolder : IInstructionContext, IDisposable
    {
    }
}
