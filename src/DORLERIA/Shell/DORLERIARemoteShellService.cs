using System.Threading.Tasks;
using Communication.Server.RSH4581;
using DORLERIA.Shell.Data;

namespace DORLERIA.Shell
{
    /// <summary>
    /// Runs the commands of a remote shell session in the DORLERIA shell, returning their output.
    /// </summary>
    public class DORLERIARemoteShellService : IShellService
    {
        private readonly DORLERIAShellProgram _shell;

        public DORLERIARemoteShellService(DORLERIAShellProgram shell)
        {
            _shell = shell;
        }

        public async Task<RemoteShellResult> ExecuteCommand(string command)
        {
            var result = await _shell.ExecuteAsync(new ShellCommandParameters { CommandText = command, WantOutput = true });
            return new RemoteShellResult { Content = result.Content, SessionTerminated = result.SessionTerminated };
        }
    }
}
