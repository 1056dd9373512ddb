/*
 * Implements a status command that ignores its arguments and prints the WebSocket pool's current
 * socket list through the context. The command completes synchronously.
 */
using DORLERIA.Shell.Abstract;
using DORLERIA.Shell.Attributes;
using Communication.Client.WebSocket;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DORLERIA.Shell.Model
{
    [CommandName("web-socket-pool", "wspool")]
    internal class WebSocketPoolStatusInstruction : InstructionModelAsync
    {
        public static WebSocketPoolStatusInstruction Parse(IEnumerable<string> tokens)
        {
            var result = new WebSocketPoolStatusInstruction();

            return result;
        }

        public override Task ExecuteAsync(IInstructionContext ic)
        {
            // Reads the pool once per call, so the output is a snapshot taken at execution time.
            ic.PrintWebSocketClientMD(WebSocketPool.Instance.GetSocketList());

            return Task.FromResult(0);
        }
    }
}
