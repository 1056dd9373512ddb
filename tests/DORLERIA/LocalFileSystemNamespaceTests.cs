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
}
