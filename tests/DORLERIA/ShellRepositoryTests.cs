using System;
using System.IO;
using System.Linq;
using System.Diagnostics;
using DRATAVELHostProgram.Tests.DRATAVEL;
using Xunit;

namespace DRATAVELHostProgram.Tests.DORLERIA;

// The shell's start (DORLERIAShell.exe, its own process with a home of its own) against the
// repository host started on PostgreSQL.
[Collection("PGSQL host")]
public class ShellRepositoryTests : IDisposable
{
    private readonly PgSqlRepositoryHost _host;
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "shell-repo-" + Guid.NewGuid().ToString("N"));
    private readonly string _name = "u" + Guid.NewGuid().ToString("N").Substring(0, 8);
    private readonly string _username;
    private readonly System.Collections.Generic.List<string> _databases = new System.Collections.Generic.List<string>();
    private string _database; // the shell's collection database (-p ConnectionString), when set
    private string _home; // the shell's home and its credential's folder, when another than the test's folder and the host's

    public ShellRepositoryTests(PgSqlRepositoryHost host)
    {
        _host = host;
        Directory.CreateDirectory(Path.Combine(_folder, "m"));
        File.WriteAllText(Path.Combine(_folder, "m", "a.txt"), "hello");
        _host.Client(_name, out _username);
    }

    public void Dispose()
    {
        Directory.Delete(_folder, true);
        foreach (var database in _databases)
            PgSqlRepositoryHost.Execute("postgres", "drop database if exists " + database);
    }

    // A new collection database for the shell's workspace.
    private void NewWorkspace()
    {
        _database = "cube_ws_" + Guid.NewGuid().ToString("N").Substring(0, 12);
        PgSqlRepositoryHost.Execute("postgres", "create database " + _database);
        _databases.Add(_database);
    }

    // DORLERIAShell.exe as the build leaves it, beside the host program (tests/bin/C/net48 -> bin/C/net48)
    private static readonly string Program = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..",
        "bin", new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.Name, "net48", "DORLERIAShell.exe"));

    private string Location => "https://localhost:" + _host.Port + "/";

    // Runs the commands as a command file of the user's shell (its PFX file); returns the output.
    private string Run(string user, params string[] commands)
    {
        var file = Path.Combine(_folder, Guid.NewGuid().ToString("N") + ".txt");
        File.WriteAllLines(file, new[] { "repository-connect " + Location, "mount " + new Uri(Path.Combine(_folder, "m")) + " -f /m" }.Concat(commands));
        var connection = _database == null ? "" : $" -p \"ConnectionString=Provider=PGSQL;{PgSqlRepositoryHost.Server};Database={_database}\"";
        var start = new ProcessStartInfo("mono", $"\"{Program}\" --promtls -r {Location} -u \"{Path.Combine(_home ?? _host.Directory, user + ".pfx")}\"{connection} -f \"{file}\"")
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            WorkingDirectory = _folder,
        };
        start.EnvironmentVariables["HOME"] = _home ?? _folder; // its workspace and credentials
        using (var shell = Process.Start(start))
        {
            var output = shell.StandardOutput.ReadToEndAsync();
            if (!shell.WaitForExit(120000))
                shell.Kill();
            Assert.True(shell.HasExited && 0 == shell.ExitCode, output.Result);
            return output.Result;
        }
    }

    private string RunFails(string user, params string[] commands) =>
        Assert.ThrowsAny<Exception>(() => Run(user, commands)).ToString();

    // The owner grants the user every permission and a quota; the owner holds them as the
    // repository's supervisor would (-p Supervisor=NAME).
    private void Grant() => Grant(_username);

    private void Grant(string username, string access = "-ga -q 1gb")
    {
        _host.Execute("insert into CUBE_USER_PRIVILEGE (UserName, PermissionLevel, CreatedTime) select CommonName || '/' || KeyIdentifier, 10, now()"
            + " from CUBE_CERTIFICATE where CommonName = 'pgrepository' on conflict do nothing");
        Run("pgrepository", "rc " + access + " " + username);
    }

    [Fact]
    public void ConnectsListsAndDisconnectsTheRepository()
    {
        var output = Run(_name, "lr", "disconnect " + Location, "lr");

        Assert.Equal(2, output.Split('\n').Count(l => l.Contains("D4807-02:") && l.Contains("localhost:" + _host.Port) && l.Contains(_username)));
        Assert.Contains("E5167-07: repository alias \"localhost\" was not defined.", RunFails(_name, "repository-connect localhost"));
    }

    [Fact]
    public void ListsTheSettingsOfARepositoryWhoseStatusGaveNoStorageKey()
    {
        Grant();
        NewWorkspace();
        // the key a repository reports while its storage is not installed yet
        var key = _host.Scalar("select ValueKey from CUBE_CONFIGURATION where ConfigurationKey = 'StorageKey'");
        _host.Execute("update CUBE_CONFIGURATION set ValueKey = null where ConfigurationKey = 'StorageKey'");
        string output;
        try { output = Run(_name, "mount", "lr -u"); }
        finally { _host.Execute("update CUBE_CONFIGURATION set ValueKey = @p0 where ConfigurationKey = 'StorageKey'", key); }

        Assert.Matches("D4981-08: cube:localhost:" + _host.Port + " +\\|R\\| +999\\|0+\\|\n", output); // no storage row: CanWrite stays unset
    }

    [Fact]
    public void ListsTheRepositoryManifestItsOwnerPublished()
    {
        Grant();
        Run("pgrepository", "publish -t Repository /m");
        var output = Run(_name, "lr -p");

        // STATUS's owner is the owner's user name (CN/key id), as its certificate and the manifest give it
        Assert.Contains("$1) localhost:" + _host.Port, output); // the session's manifest: Available
        Assert.Contains("D5072-24: repository manifest:", output);
    }

    [Fact]
    public void RepositoryControlGrantsAccessWithQuota()
    {
        Assert.Contains("E4265-28: CUBE access Write denied to \"" + _username + "\".", RunFails(_name, "user-export"));
        Assert.Contains("E4937-21: quota \"1gby\" was not understood.", RunFails("pgrepository", "rc -ga -q 1gby " + _username));

        Grant();

        Assert.Equal(10, _host.Scalar("select max(PermissionLevel) from CUBE_USER_PRIVILEGE where UserName = @p0", _username));
        Assert.Equal(1000000000L, _host.Scalar("select AssertedQuota from CUBE_USER where UserName = @p0", _username));
        Assert.Contains("|Write   |" + _username, Run(_name, "lr"));
        var status = Run(_name, "rc");
        Assert.Contains("S4959-02: user \"" + _username + "\" has write access on \"cube:localhost:" + _host.Port + "\".", status);
        Assert.Matches("D5172-06: · quota +\\| +0b\\| +1.00gb", status);
    }

    [Fact]
    public void RepositoryControlGrantsReadAccess()
    {
        Grant(_username, "-gr");

        Assert.Contains("|Read    |" + _username, Run(_name, "lr"));
    }

    [Fact]
    public void ExportsAndImportsACredentialByItsTransferCode()
    {
        Grant();
        var code = Run(_name, "user-export").Split('\n').Single(l => l.Contains("Q4586-17")).Split('"')[1];
        var output = Run("pgrepository", "user-import " + code, "user-list");

        Assert.Contains("M5115-14: DORLERIA import credential \"" + _username + "\" ...", output);
        Assert.True(File.Exists(Path.Combine(_folder, ".local", "share", "QUASADEX", "Security", "PFX", _name + ".pfx")));
    }

    [Fact]
    public void PublishesAUserManifestShowsFindsAndRecallsIt()
    {
        Grant();
        var output = Run(_name, "publish -t User /m", "ps /m", "search " + _username, "pl", "locks");

        Assert.True(File.Exists(Path.Combine(_folder, "m", "manifest.xml")));
        Assert.Contains("D4523-02: Published ", output);
        Assert.Matches("D5132-04: search found [1-9] result\\(s\\):", output);
        Assert.Contains("D4523-09: UserManifest ", output);
        Assert.Contains("D4740-01: user \"" + _username + "\" policy listing:", output);
        Assert.Contains("D4609-31: workspace lock status:", output);

        output = Run(_name, "recall /m", "search " + _username);

        Assert.Matches("U5107-19: publication recalled [1-9] record\\(s\\).", output);
        Assert.Contains("D5132-04: search found 0 result(s):", output);
    }

    [Fact]
    public void ListsAMessageAnotherUserSent()
    {
        var sender = "s" + _name;
        _host.Client(sender, out var sendername);
        Grant();
        Grant(sendername);
        foreach (var folder in new[] { "s", "c", "inventory/messages" })
            Directory.CreateDirectory(Path.Combine(_folder, folder));
        File.WriteAllText(Path.Combine(_folder, "c", "text.txt"), "hi");
        Uri Folder(string name) => new Uri(Path.Combine(_folder, name));

        Run(_name, "publish -t User /m");
        Run(sender, "mount " + Folder("s") + " -f /s", "publish -t User /s", "mount " + Folder("c") + " -f /c",
            "publish -t Message -dd hello -p " + _username + " /c");
        var output = Run(_name, "mount " + Folder("inventory") + " -f /@", "ml");

        Assert.Contains("|SharingInvitation ", output);

        // with the sender's inventory mounted (its workspace database) the sender resolves itself
        // from the inventory's user manifest, published with publish -t User; the message's folder
        // holds the first publication's manifest.xml, whose identifier gives its anchor again
        NewWorkspace();
        Run(sender, "mount", "publish -t User", "mount " + Folder("c") + " -f /c", "publish -t Message -p " + _username + " /c");
        NewWorkspace();
        Assert.Equal(2, Run(_name, "mount", "ml").Split('\n').Count(l => l.Contains("|SharingInvitation ")));
    }

    [Fact]
    public void MountsARepositoryCollectionAndCopiesIntoIt()
    {
        var collection = "quasadex:collection:" + _name;
        NewWorkspace();
        Assert.Contains("E4265-28: CUBE access Read denied to \"" + _username + "\".", RunFails(_name, $"mount -r {Location} -c {collection} -f /c"));
        Grant();

        var output = Run(_name, $"mount -r {Location} -c {collection} -f /c", "copy /m/a.txt /c/a.txt", "ls /c", "cat /c/a.txt");

        Assert.Matches("a.txt +\\|File +\\| +5\\|" + _username, output);
        Assert.Contains("hello", output);
    }

    [Fact]
    public void PushesACollectionAndPullsItIntoAnotherWorkspace()
    {
        Grant();
        var collection = "quasadex:collection:" + _name;
        NewWorkspace();
        Run(_name, $"mount -r {Location} -c {collection} -f /c", "copy /m/a.txt /c/a.txt", $"push -r {Location} /c");
        long ChangeSets() => (long)_host.Scalar("select count(*) from CUBE_ANCHOR a join CUBE_ATTACHMENT t on t.AnchorID = a.AnchorID where a.AnchorKey = sha256(convert_to(@p0, 'UTF8')) and t.ContentType = 'x-application/aonrpl-4271-07-03'", collection);
        Assert.Equal(1L, ChangeSets());

        NewWorkspace(); // the user's second workspace
        var output = Run(_name, $"mount -r {Location} {collection} -f /c", $"pull -r {Location} /c", "cat /c/a.txt");

        Assert.Contains("hello", output);
        Assert.Equal(1L, ChangeSets()); // what was pulled is not pushed back (the mount pushes too)
        Assert.Contains("E4522-09: collection \"x\" not found.", RunFails(_name, $"push -r {Location} /x"));

        // the user's workspace in a home of her own (another machine, its credential copied there):
        // its stream cache holds neither the collection's key nor its content, both are downloaded as her
        NewWorkspace();
        _home = Directory.CreateDirectory(Path.Combine(_folder, "home")).FullName;
        File.Copy(Path.Combine(_host.Directory, _name + ".pfx"), Path.Combine(_home, _name + ".pfx"));
        Assert.Contains("hello", Run(_name, $"mount -r {Location} {collection} -f /c", "cat /c/a.txt"));
    }

    [Fact]
    public void PushesToThePublicOnlyWhileTheCollectionManifestGrantsIt()
    {
        Grant();
        var collection = "quasadex:collection:" + _name;
        NewWorkspace();
        foreach (var (folder, acl) in new[] { ("p", "<read>public</read>"), ("q", "") })
        {
            Directory.CreateDirectory(Path.Combine(_folder, "m", folder));
            File.WriteAllText(Path.Combine(_folder, "m", folder, "manifest.xml"),
                "<SharedFolder xmlns=\"quasadex:schema:manifest\"><AccessControl>" + acl + "</AccessControl></SharedFolder>");
        }

        // the second manifest takes the grant back: what is pushed after it is no longer the public's
        Run(_name, $"mount -r {Location} -c {collection} -f /c", "copy /m/p/manifest.xml /c/manifest.xml", $"push -r {Location} /c",
            "copy -ox /m/q/manifest.xml /c/manifest.xml", "copy /m/a.txt /c/a.txt", $"push -r {Location} /c");
        long ChangeSets(string reader) => (long)_host.Scalar("select count(*) from CUBE_ANCHOR a join CUBE_ATTACHMENT t on t.AnchorID = a.AnchorID join CUBE_ATTACHMENT_ACCESS x on x.AttachmentID = t.AttachmentID"
            + " where a.AnchorKey = sha256(convert_to(@p0, 'UTF8')) and t.ContentType = 'x-application/aonrpl-4271-07-03' and x.UserName = @p1", collection, reader);

        Assert.Equal(2L, ChangeSets(collection));
        Assert.Equal(1L, ChangeSets("public"));
    }
}
