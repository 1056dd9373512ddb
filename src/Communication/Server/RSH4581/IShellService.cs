using System.Threading.Tasks;

namespace Communication.Server.RSH4581
{
    public interface IShellService
    {
        Task<RemoteShellResult> ExecuteCommand(
            string command);

    } // end interface
}
