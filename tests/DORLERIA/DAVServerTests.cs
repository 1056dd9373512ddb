using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Xml;
using DORLERIA;
using DORLERIA.Shell;
using DORLERIA.Web.DAV.Converters;
using Xunit;

namespace DRATAVELHostProgram.Tests.DORLERIA;

/// <summary>
/// The shell's DAV server, started as the shell starts it (--dav with a command, here the mount of
/// a folder made for the test), on a free port of 127.0.0.1.
/// </summary>
public class DAVServerFixture : IDisposable
{
    public string Folder { get; } = Path.Combine(Path.GetTempPath(), "dav-mount-" + Guid.NewGuid().ToString("N"));
    public string Base { get; }
    public int RunResult { get; }
    private readonly DORLERIAShellProgram _shell = new DORLERIAShellProgram(); // its Dispose ends the process-wide web-socket pool

    public DAVServerFixture()
    {
        Directory.CreateDirectory(Path.Combine(Folder, "sub"));
        File.WriteAllText(Path.Combine(Folder, "a.txt"), "hello");
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Base = "http://127.0.0.1:" + port;
        DORLERIAWorkspaceManager.Clear(); // a shell of an earlier test registered its workspace under the same key
        RunResult = _shell.Run("--dav", "--port", port.ToString(), "mount", new Uri(Folder).ToString(), "-f", "/dav");
    }

    public void Dispose()
    {
        _shell.Server.Dispose();
        DORLERIAWorkspaceManager.Clear();
    }
}

// The shell resets the static DORLERIA configuration, which the device certificate test sets.
[Collection("DORLERIAConfiguration")]
public class DAVServerTests : IClassFixture<DAVServerFixture>
{
    private readonly DAVServerFixture _dav;

    public DAVServerTests(DAVServerFixture dav) => _dav = dav;

    private WebClient Client(string depth = null)
    {
        var result = new WebClient { BaseAddress = _dav.Base };
        if (depth != null) result.Headers["Depth"] = depth;
        return result;
    }

    [Fact]
    public void ServesTheMountedFolderAsTheShellStartsIt()
    {
        Assert.Equal(0, _dav.RunResult);

        var root = Client("1").UploadString("/", "PROPFIND", "");
        var folder = Client("1").UploadString("/dav/", "PROPFIND", "");
        var get = Client().DownloadString("/dav/a.txt");
        var listing = Client().DownloadString("/dav/");
        Client().UploadString("/dav/sub/below.txt", "PUT", "below");
        Client().UploadString("/dav/sub/inner", "MKCOL", "");
        Client().UploadString("/dav/sub/inner", "DELETE", "");
        Client().UploadString("/dav/a.txt", "PUT", "replaced");
        var below = Client("0").UploadString("/dav/sub/below.txt", "PROPFIND", "");
        var relisting = Client().DownloadString("/dav/");
        Client().UploadString("/dav/made", "MKCOL", "");
        var missing = Assert.Throws<WebException>(() => Client().DownloadString("/dav/missing.txt"));

        Assert.Contains("<D:href>/dav</D:href>", root);
        Assert.Contains("<D:href>/dav/a.txt</D:href>", folder);
        Assert.Contains("<D:href>/dav/sub</D:href>", folder);
        Assert.Equal("hello", get);
        Assert.Contains("<a href=\"/dav/a.txt\">a.txt</a>", listing);
        Assert.Equal("below", File.ReadAllText(Path.Combine(_dav.Folder, "sub", "below.txt")));
        Assert.Contains("<D:getcontentlength>5</D:getcontentlength>", below); // not the 0 of the empty file the PUT made first
        Assert.False(Directory.Exists(Path.Combine(_dav.Folder, "sub", "inner")));
        Assert.Equal("replaced", File.ReadAllText(Path.Combine(_dav.Folder, "a.txt")));
        Assert.Matches(@"a\.txt</a>\s*</td>\s*<td>File</td>\s*<td>8</td>", relisting); // not the 5 bytes of hello listed before
        Assert.True(Directory.Exists(Path.Combine(_dav.Folder, "made")));
        Client().UploadString("/dav/made", "DELETE", "");
        Assert.False(Directory.Exists(Path.Combine(_dav.Folder, "made")));
        var response = (HttpWebResponse)missing.Response;
        Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
        Assert.Contains("<h1>404 Not Found</h1>", new StreamReader(response.GetResponseStream()).ReadToEnd());
    }

    // RFC 4918: a Timeout header may list Infinite first and a count above int range, as Windows sends it.
    [Fact]
    public void LocksAFileForATimeoutListWithInfinite()
    {
        var client = Client("0");
        client.Headers["Timeout"] = "Infinite, Second-4100000000";

        var answer = client.UploadString("/dav/a.txt", "LOCK",
            "<?xml version=\"1.0\"?><D:lockinfo xmlns:D=\"DAV:\"><D:lockscope><D:exclusive/></D:lockscope><D:locktype><D:write/></D:locktype><D:owner>t</D:owner></D:lockinfo>");

        Assert.Contains("lockdiscovery", answer);
    }

    // RFC 4918: a collection's resourcetype holds an empty collection element, a file's is empty.
    [Fact]
    public void PropFindMarksFoldersWithTheCollectionElement()
    {
        var cs = ChangeSetFactory.CreateChangeSet()
            .WithElement(ChangeSetFactory.Directory("sub"))
            .WithElement(ChangeSetFactory.File("a.txt"));

        var doc = new AONDAVChangeSetConverter4329().WithBaseURI("dav").Convert(cs);

        var ns = new XmlNamespaceManager(doc.NameTable);
        ns.AddNamespace("D", "DAV:");
        Assert.Equal(2, doc.SelectNodes("//D:prop/D:resourcetype", ns).Count);
        Assert.Equal(1, doc.SelectNodes("//D:prop/D:resourcetype/D:collection", ns).Count);
        Assert.DoesNotContain("collection", doc.DocumentElement.InnerText);
    }
}
