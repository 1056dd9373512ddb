using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using DRATAVELHostProgram.Tests.DRATAVEL;
using Xunit;

namespace DRATAVELHostProgram.Tests.DORLERIA;

// The workspace inventory of the shell's start (DORLERIAShell.exe, its own process and home) on a
// collection database of its own, against the repository host started on PostgreSQL.
[Collection("PGSQL host")]
public class ShellInventoryTests : IDisposable
{
    private readonly PgSqlRepositoryHost _host;
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "shell-inv-" + Guid.NewGuid().ToString("N"));
    private readonly string _catalog = "cube_dorinv_" + Guid.NewGuid().ToString("N").Substring(0, 12);
    private readonly string _name = "i" + Guid.NewGuid().ToString("N").Substring(0, 8);
    private readonly string _username;

    public ShellInventoryTests(PgSqlRepositoryHost host)
    {
        _host = host;
        Directory.CreateDirectory(_folder);
        _host.Client(_name, out _username);
        PgSqlRepositoryHost.Execute("postgres", "create database " + _catalog);
    }

    public void Dispose()
    {
        PgSqlRepositoryHost.Execute("postgres", "drop database if exists " + _catalog + " with (force)");
        Directory.Delete(_folder, true);
    }

    private static readonly string Program = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..",
        "bin", new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.Name, "net48", "DORLERIAShell.exe"));

    // Runs the commands as a command file of the user's shell; returns its exit code and output.
    private (int, string) Run(string user, params string[] commands)
    {
        var file = Path.Combine(_folder, Guid.NewGuid().ToString("N") + ".txt");
        File.WriteAllLines(file, commands);
        var location = "https://localhost:" + _host.Port + "/";
        var connection = "ConnectionString=Provider=PGSQL;" + PgSqlRepositoryHost.Server + ";Database=" + _catalog;
        var start = new ProcessStartInfo("mono", $"\"{Program}\" --promtls -r {location} -u \"{Path.Combine(_host.Directory, user + ".pfx")}\" -p \"{connection}\" -f \"{file}\"")
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            WorkingDirectory = _folder,
        };
        start.EnvironmentVariables["HOME"] = _folder;
        using (var shell = Process.Start(start))
        {
            var output = shell.StandardOutput.ReadToEndAsync();
            if (!shell.WaitForExit(120000))
                shell.Kill();
            return (shell.ExitCode, output.Result);
        }
    }

    [Fact]
    public void MountsTheInventoryAndRestoresAPersistentMountFromIt()
    {
        var (code, output) = Run(_name, "mount");
        Assert.Equal(7, code);
        Assert.Contains("CUBE access Read denied to", output);

        // the owner grants the user access, as in ShellRepositoryTests
        _host.Execute("insert into CUBE_USER_PRIVILEGE (UserName, PermissionLevel, CreatedTime) select CommonName || '/' || KeyIdentifier, 10, now()"
            + " from CUBE_CERTIFICATE where CommonName = 'pgrepository' on conflict do nothing");
        Assert.Equal(0, Run("pgrepository", "rc -ga -q 1gb " + _username).Item1);
        (code, output) = Run(_name, "mount", "mount -b -c -p quasadex:collection:" + _catalog + " -f /d", "mkdir /d/x");
        Assert.True(0 == code, output);

        (code, output) = Run(_name, "mount", "lscol", "ls -r /@", "ls /d");
        Assert.True(0 == code, output);
        Assert.Matches("RP W\\| *[0-9]+\\|Ready +\\|/d +\\|quasadex:collection:" + _catalog, output);
        Assert.Contains("mount-table.xml", output);
        Assert.Matches("x +\\|directory", output);
    }

    [Fact]
    public void ANotificationRaisedWithTheInventoryMountedReachesTheWorkspacesAcquirer()
    {
        _host.Execute("insert into CUBE_USER_PRIVILEGE (UserName, PermissionLevel, CreatedTime) select CommonName || '/' || KeyIdentifier, 10, now()"
            + " from CUBE_CERTIFICATE where CommonName = 'pgrepository' on conflict do nothing");
        Assert.Equal(0, Run("pgrepository", "rc -ga -q 1gb " + _username).Item1);

        var (code, output) = Run(_name, "notify -u i1 -c hello foo:bar", "mount", "notify -u i1 -c hello foo:bar");
        Assert.True(0 == code, output);
        // before the mount nothing acquires the kind, after it the inventory's acquirer does
        Assert.Contains("M5094-13: notification acquirer for \"foo:bar\" unavailable.", output);
        Assert.Contains("U5092-14: TODO: GetInfo(foo:bar)!", output);
    }
}
