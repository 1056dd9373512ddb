using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using Common;
using Common.Logging;
using DORLERIA.Shell;
using DRATAVELHostProgram.Tests.DRATAVEL;
using Xunit;

namespace DRATAVELHostProgram.Tests.DORLERIA;

// The shell run as DORLERIAShell.exe runs it, against the repository host started on PostgreSQL.
[Collection("PGSQL host")]
public class ShellRepositoryTests : IDisposable
{
    private class CollectingFollower : ILogFollower
    {
        public readonly ConcurrentQueue<string> Headers = new();
        public void Submit(ILogMessage message, LogMessageSubmitOptions options) => Headers.Enqueue(message.Header);
    }

    private static readonly CollectingFollower Output = new();

    private readonly PgSqlRepositoryHost _host;
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "shell-repo-" + Guid.NewGuid().ToString("N"));
    private readonly string _name = "u" + Guid.NewGuid().ToString("N").Substring(0, 8);
    private readonly string _username;

    public ShellRepositoryTests(PgSqlRepositoryHost host)
    {
        _host = host;
        LogContext.Default.AddFollower(Output);
        Directory.CreateDirectory(_folder);
        File.WriteAllText(Path.Combine(_folder, "a.txt"), "hello");
        _host.Client(_name, out _username);
    }

    public void Dispose()
    {
        Directory.Delete(_folder, true);
    }

    private string Location => "https://localhost:" + _host.Port + "/";

    // Runs the commands as a command file of a shell of the user (its PFX file); returns the output.
    private string Run(string user, params string[] commands)
    {
        var file = Path.Combine(_folder, Guid.NewGuid().ToString("N") + ".txt");
        File.WriteAllLines(file, new[] { "repository-connect " + Location, "mount " + new Uri(_folder) + " -f /m" }.Concat(commands));
        DORLERIAWorkspaceManager.Clear(); // a shell of an earlier test registered its workspace under the same key
        var before = Output.Headers.Count;
        var result = new DORLERIAShellProgram().Run("--promtls", "-r", Location, "-u", Path.Combine(_host.Directory, user + ".pfx"), "-f", file);
        var output = string.Join("\n", Output.Headers.Skip(before));
        Assert.True(0 == result, output);
        return output;
    }

    private string RunFails(string user, params string[] commands) =>
        Assert.ThrowsAny<Exception>(() => Run(user, commands)).ToString();

    // The owner grants the user every permission and a quota; the owner holds them as the
    // repository's supervisor would (-p Supervisor=NAME).
    private void Grant()
    {
        _host.Execute("insert into CUBE_USER_PRIVILEGE (UserName, PermissionLevel, CreatedTime) select CommonName || '/' || KeyIdentifier, 10, now()"
            + " from CUBE_CERTIFICATE where CommonName = 'pgrepository' on conflict do nothing");
        Run("pgrepository", "rc -ga -q 1gb " + _username);
    }

    [Fact]
    public void ConnectsListsAndDisconnectsTheRepository()
    {
        var output = Run(_name, "lr", "disconnect " + Location, "lr");

        Assert.Equal(2, output.Split('\n').Count(l => l.Contains("D4807-02:") && l.Contains("localhost:" + _host.Port) && l.Contains(_username)));
        Assert.Contains("E5167-07: repository alias \"localhost\" was not defined.", RunFails(_name, "repository-connect localhost"));
    }

    [Fact]
    public void RepositoryControlGrantsAccessWithQuota()
    {
        Assert.Contains("E4265-28: CUBE access Write denied to \"" + _username + "\".", RunFails(_name, "user-export"));
        Assert.Contains("E4937-21: quota \"1gby\" was not understood.", RunFails("pgrepository", "rc -ga -q 1gby " + _username));

        Grant();

        Assert.Equal(10, _host.Scalar("select PermissionLevel from CUBE_USER_PRIVILEGE where UserName = @p0", _username));
        Assert.Equal(1000000000L, _host.Scalar("select AssertedQuota from CUBE_USER where UserName = @p0", _username));
        Assert.Contains("|Write   |" + _username, Run(_name, "lr"));
        var status = Run(_name, "rc");
        Assert.Contains("S4959-02: user \"" + _username + "\" has write access on \"cube:localhost:" + _host.Port + "\".", status);
        Assert.Matches("D5172-06: · quota +\\| +0b\\| +1.00gb", status);
    }

    [Fact]
    public void ExportsAndImportsACredentialByItsTransferCode()
    {
        Grant();
        var code = Run(_name, "user-export").Split('\n').Single(l => l.Contains("Q4586-17")).Split('"')[1];
        var saved = Path.Combine(global::DORLERIA.Configuration.DORLERIAConfiguration.CredentialDirectory, _name + ".pfx");
        try
        {
            var output = Run("pgrepository", "user-import " + code, "user-list");

            Assert.Contains("M5115-14: DORLERIA import credential \"" + _username + "\" ...", output);
            Assert.True(File.Exists(saved));
        }
        finally
        {
            File.Delete(saved);
        }
    }

    [Fact]
    public void PublishesAUserManifestThenShowsAndFindsIt()
    {
        Grant();
        var output = Run(_name, "publish -t User /m", "ps /m", "search " + _username, "pl", "locks");

        Assert.True(File.Exists(Path.Combine(_folder, "manifest.xml")));
        Assert.Contains("D4523-02: Published ", output);
        Assert.Matches("D5132-04: search found [1-9] result\\(s\\):", output);
        Assert.Contains("D4523-09: UserManifest ", output);
        Assert.Contains("D4740-01: user \"" + _username + "\" policy listing:", output);
        Assert.Contains("D4609-31: workspace lock status:", output);
    }
}
