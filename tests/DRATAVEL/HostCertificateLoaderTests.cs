using DORLERIA.Security;
using DRATAVEL.Security;
using Xunit;

namespace DRATAVELHostProgram.Tests.DRATAVEL;

public class HostCertificateLoaderTests
{
    [Fact]
    public void SetupCreatesTheSelfSignedRepositoryCredentialInTheWorkingDirectory()
    {
        var directory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;

        var security = HostCertificateLoader.CreateCredential(new PfxProtectionService(), "repo1", "cube://repo1.example.invalid/", "repo1.pfx", directory);

        Assert.Contains("CN=repo1", security.ToDebugString());
        Assert.True(File.Exists(Path.Combine(directory, "repo1.pfx")));
        Directory.Delete(directory, true);
    }
}
