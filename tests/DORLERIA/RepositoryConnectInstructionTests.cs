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
    // Nothing listens on the discard port (and the CUBE driver may not be loaded), so the
    // repository reads as not connected.
    [Fact]
    public async Task ReportsAnUnreachableRepositoryAsNotConnected()
    {
        var shell = new DORLERIAShellProgram();
        var connect = RepositoryConnectInstruction.Parse(new[] { "https://127.0.0.1:9/" });

        using (var ic = shell.CreateInstructionContext())
            await connect.ExecuteAsync(ic);

        var status = connect.Status.Single();
        Assert.False(status.IsConnected);
        Assert.Equal("127.0.0.1", status.HostName);
    }
}
