using System.IO;
using System.Linq;
using DORLERIA.FileSystems;
using DORLERIA.Local;
using Xunit;

namespace DRATAVELHostProgram.Tests.DORLERIA;

public class LocalFileSystemNamespaceTests
{
    [Fact]
    public void CopiesAFolderThroughItsNamespaces()
    {
        var root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        var source = Directory.CreateDirectory(Path.Combine(root, "source", "docs")).Parent.FullName;
        File.WriteAllText(Path.Combine(source, "docs", "readme.txt"), "hello");
        var target = Directory.CreateDirectory(Path.Combine(root, "target")).FullName;
        try
        {
            var projector = new LocalFileSystemProjector(source);
            Assert.Equal(new[] { "docs/readme.txt" }, projector.GetFiles("docs").Select(p => p.Replace('\\', '/')));

            var destination = new LocalFileSystemNamespace();
            destination.Open(Path.Combine(target, "copy"), out var remainder);
            Assert.Equal(new[] { "copy" }, remainder);

            destination.Write(projector.IO.Read());
            Assert.Equal("hello", File.ReadAllText(Path.Combine(target, "docs", "readme.txt")));
        }
        finally
        {
            Directory.Delete(root, true);
        }
    }

    [Fact]
    public void KeepsNoDigestOfAFileReplacedWhileItWasHashed()
    {
        var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        File.WriteAllText(path, "old");
        File.SetLastWriteTimeUtc(path, System.DateTime.UtcNow.AddDays(-1));
        try
        {
            var content = new LocalStreamContent(path);
            using (content.GetContent())
            {
                File.Delete(path);
                File.WriteAllText(path, "new");
                content.CalculateDigest();
            }

            Assert.NotEqual(content.OriginalDigest, new LocalStreamContent(path).OriginalDigest);
        }
        finally
        {
            File.Delete(path);
        }
    }
}
