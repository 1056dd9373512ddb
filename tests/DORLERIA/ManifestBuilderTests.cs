using System.IO;
using System.Text;
using DORLERIA.Manifest;
using DORLERIA.Shell;
using Xunit;

namespace DRATAVELHostProgram.Tests.DORLERIA;

// The shell resets the static DORLERIA configuration, which the device certificate test sets.
[Collection("DORLERIAConfiguration")]
public class ManifestBuilderTests
{
    // Builds a repository manifest with the publish instruction's builder and the shell's repository
    // locator; the template is checked against the embedded ManifestSchema.xsd. The builder is given
    // no workspace: only one shell per process may register one (see ShellTests).
    [Fact]
    public void BuildsAndRereadsARepositoryManifest()
    {
        var shell = new DORLERIAShellProgram();
        using (var ic = shell.CreateInstructionContext())
        {
            var repository = ic.GetRepository("https://repo.example.org/");
            var builder = new DORLERIAManifestBuilder().WithRepository(repository);
            builder.Kind = ManifestKind.Repository;
            builder.SetPropertyText("Owner", "alice");

            builder.Validate();

            var text = builder.ManifestToPublish.ToDebugString();
            var reread = XmlManifestFactory.Read(new MemoryStream(Encoding.UTF8.GetBytes(text)));
            Assert.Equal(ManifestKind.Repository, reread.Template);
            Assert.Equal("alice", reread.GetPropertyText("Owner"));
            Assert.Equal(repository.Location, reread.PublicationIdentifier);
        }
    }
}
