using BRIVOTEC.Security.Implementation;
using Xunit;

namespace DRATAVELHostProgram.Tests.BRIVOTEC;

public class CubeNetCredentialTests
{
    // Keeps the credential folder per instance instead of the static DefaultSecurityDirectory.
    private class FolderSecurityProvider : X4036SecurityProvider
    {
        private readonly string _folder;
        public FolderSecurityProvider(string folder) { _folder = folder; }
        protected override string ValidateSecurityDirectory() => _folder;
    }

    [Fact]
    public void AMissingContainerIsGeneratedAsASelfSignedCredentialAndReadBack()
    {
        var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "cubenet-" + Guid.NewGuid())).FullName;

        var created = new FolderSecurityProvider(folder).CreatePublicKey("node.pfx");
        var loaded = new FolderSecurityProvider(folder).CreatePublicKey("node.pfx");

        Assert.True(created.HasPrivateKey);
        Assert.Equal("CN=node", created.KeyCertificate.Subject);
        Assert.Equal(created.KeyIdentifier, loaded.KeyIdentifier);
        Directory.Delete(folder, true);
    }
}
