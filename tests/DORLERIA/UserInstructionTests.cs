using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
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

    [Fact]
    public async Task UserCreateWritesASelfSignedCredentialWithItsKey()
    {
        var folder = Path.Combine(Path.GetTempPath(), "users-" + Guid.NewGuid());
        Directory.CreateDirectory(folder);
        DORLERIAConfiguration.Reset();
        DORLERIAConfiguration.SecurityDirectory = folder;

        var shell = new DORLERIAShellProgram(); // its Dispose ends the process-wide web-socket pool

        var created = await shell.ExecuteAsync(new ShellCommandParameters { CommandText = "user-create alice secret", WantOutput = true });
        var pfx = Path.Combine(DORLERIAConfiguration.CredentialDirectory, "alice.pfx");
        var cert = File.Exists(pfx) ? new X509Certificate2(File.ReadAllBytes(pfx), "secret") : null;

        DORLERIAConfiguration.Reset();

        Assert.Null(created.Error);
        Assert.Equal("CN=alice", cert?.Subject);
        Assert.Equal(cert.Subject, cert.Issuer);
        Assert.True(cert.HasPrivateKey);
    }
}
