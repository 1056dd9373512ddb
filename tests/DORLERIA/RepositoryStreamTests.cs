using System.IO;
using System.Linq;
using DORLERIA.Repositories;
using DORLERIA.Streams;
using DORLERIA.Streams.IO.Contexts;
using Xunit;

namespace DRATAVELHostProgram.Tests.DORLERIA;

public class RepositoryStreamTests
{
    [Fact]
    public void WritesAStreamToTheLocalRepositoryAndReadsItBackFromItsSource()
    {
        RepositoryManager.DefaultLocalCacheDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "dorleria-cache-" + Path.GetRandomFileName())).FullName;
        var data = Enumerable.Range(0, 300000).Select(i => (byte)(i % 251)).ToArray();

        string source;
        using (var stream = new DORLERIAStream())
        {
            stream.Write(data, 0, data.Length);
            var locator = RepositoryManager.Instance.GetWriter().Write(stream.Locator);
            Assert.True(locator.IsPersistent);
            source = LocatorFormatter.ToSourceString(locator);
        }

        using (var stream = new DORLERIAStream(LocatorFormatter.FromSourceString(source), true))
        using (var copy = new MemoryStream())
        {
            stream.CopyTo(copy);
            Assert.Equal(data, copy.ToArray());
        }
    }

    [Fact]
    public void SetLengthOnAReadOnlyStreamIsRefusedAndKeepsTheContent()
    {
        using (var source = new DORLERIAStream())
        {
            source.Write(new byte[] { 1, 2, 3 }, 0, 3);
            using (var stream = new DORLERIAStream(source.Locator, true))
            {
                Assert.ThrowsAny<Exception>(() => stream.SetLength(1));
                Assert.Equal(3, stream.Length);
                Assert.False(stream.WasModified);
            }
        }
    }

    [Fact]
    public void WritesAnEmptyLocatorThroughASegmentMapWrite()
    {
        RepositoryManager.DefaultLocalCacheDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "dorleria-cache-" + Path.GetRandomFileName())).FullName;
        var key = System.Security.Cryptography.SHA256.Create().ComputeHash(new byte[0]);
        var empty = new LocatorBuilder().WithContentKey(key).WithContentLength(0).Result;

        using (new RepositoryWriteContext("test", true))
        {
            var locator = RepositoryManager.Instance.GetWriter().Write(empty);
            Assert.True(locator.IsPersistent);
            Assert.Equal(0, locator.ContentLength);
        }
    }
}
