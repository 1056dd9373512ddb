/*
 * Base for actions that run only asynchronously. Execute is sealed to throw NotSupportedException,
 * so callers must start the work through BeginExecute.
 */
using System;
using System.Web;
using Common;
using Communication.Interfaces;

namespace Communication.Server.DAV.Abstract
{
    public abstract class DAVActionAsync : DAVAction, IActionAsync
    {
        public abstract System.Threading.Tasks.Task<int> BeginExecute();

        protected DAVActionAsync(DAVContext davc)
            : base(davc) {}

        public sealed override void Execute()
            => throw new NotSupportedException("E4343-03: use [IActionAsync].");
    }
}
