using System;
using System.IO;
using System.Threading.Tasks;
using DORLERIA.Configuration;
using DORLERIA.Shell;
using DORLERIA.Shell.Data;
using Xunit;

namespace DRATAVELHostProgram.Tests.DORLERIA;

// The test points the static DORLERIA configuration at its own security folder.
[Collection("DORLERIAConfiguration")]
public class UserInstructionTests
{
    [Fact]
    public async Task TheListingShowsThePfxContainersOfTheCredentialFolder()
    {
        var folder = Path.Combine(Path.GetTempPath(), "users-" + Guid.NewGuid());
        Directory.CreateDirectory(folder);
        DORLERIAConfiguration.Reset();
        DORLERIAConfiguration.SecurityDirectory = folder;
        File.WriteAllBytes(Path.Combine(DORLERIAConfiguration.CredentialDirectory, "alice.pfx"), new byte[0]);

        var shell = new DORLERIAShellProgram(); // its Dispose ends the process-wide web-socket pool

        var listed = await shell.ExecuteAsync(new ShellCommandParameters { CommandText = "user-list -f", WantOutput = true });

        DORLERIAConfiguration.Reset(); // the next test of the collection may set the folder again

        Assert.Null(listed.Error);
        Assert.Contains("PFX        alice", listed.Content);
    }

    [Fact]
    public async Task UserCreateRefusesAMalformedName()
    {
        var shell = new DORLERIAShellProgram(); // its Dispose ends the process-wide web-socket pool

        var created = await shell.ExecuteAsync(new ShellCommandParameters { CommandText = "user-create a/b secret", WantOutput = true });

        Assert.Contains("E4525-16", created.Error?.Message);
    }
}
