using System.Linq;
using System.Threading.Tasks;
using DORLERIA.Shell;
using DORLERIA.Shell.Model;
using Xunit;

namespace DRATAVELHostProgram.Tests.DORLERIA;

// The shell resets the static DORLERIA configuration, which the device certificate test sets.
[Collection("DORLERIAConfiguration")]
public class RepositoryConnectInstructionTests
{
    // Nothing listens on the discard port of localhost. Localhost takes the given location
    // without the repository finder, whose catalog resolver (registered by any shell that ran a
    // command) waits forever offline for the search repository it would have to find itself.
    [Fact]
    public async Task ReportsAnUnreachableRepositoryAsNotConnected()
    {
        DORLERIAWorkspaceManager.Clear(); // a shell of an earlier test registered its workspace under the same key
        var shell = new DORLERIAShellProgram(); // its Dispose ends the process-wide web-socket pool
        var connect = RepositoryConnectInstruction.Parse(new[] { "https://localhost:9/" });

        using (var ic = shell.CreateInstructionContext())
        {
            var run = Task.Run(() => connect.ExecuteAsync(ic));
            Assert.Same(run, await Task.WhenAny(run, Task.Delay(30000)));
            await run;
        }

        var status = connect.Status.Single();
        Assert.False(status.IsConnected);
        Assert.Equal("localhost:9", status.HostName);
    }
}
