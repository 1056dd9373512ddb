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

// The shell's DORLERIA collections stored in a PostgreSQL database of the test's own, given as the
// shell's ConnectionString setting; each run is a new shell, as DORLERIAShell.exe runs it.
[Collection("DORLERIAConfiguration")]
public class ShellCollectionDatabaseTests : IDisposable
{
    private class CollectingFollower : ILogFollower
    {
        public readonly ConcurrentQueue<string> Headers = new();
        public void Submit(ILogMessage message, LogMessageSubmitOptions options) => Headers.Enqueue(message.Header);
    }

    private static readonly CollectingFollower Output = new();

    private readonly string _catalog = "cube_dorcol_" + Guid.NewGuid().ToString("N").Substring(0, 12);
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "shell-coldb-" + Guid.NewGuid().ToString("N"));

    public ShellCollectionDatabaseTests()
    {
        LogContext.Default.AddFollower(Output);
        Directory.CreateDirectory(_folder);
        File.WriteAllText(Path.Combine(_folder, "a.txt"), "hello");
        PgSqlRepositoryHost.Execute("postgres", "create database " + _catalog);
    }

    public void Dispose()
    {
        PgSqlRepositoryHost.Execute("postgres", "drop database if exists " + _catalog + " with (force)");
        Directory.Delete(_folder, true);
    }

    // Mounts the folder at /m and the collection at /c, then runs the commands as a command file; returns the output.
    private string Run(params string[] commands)
    {
        var file = Path.Combine(_folder, Guid.NewGuid().ToString("N") + ".txt");
        File.WriteAllLines(file, new[] { "mount " + new Uri(_folder) + " -f /m", "mount -b -c quasadex:collection:" + _catalog + " -f /c" }.Concat(commands));
        DORLERIAWorkspaceManager.Clear();
        var before = Output.Headers.Count;
        Assert.Equal(0, new DORLERIAShellProgram().Run("-p", "ConnectionString=Provider=PGSQL;" + PgSqlRepositoryHost.Server + ";Database=" + _catalog, "-f", file));
        return string.Join("\n", Output.Headers.Skip(before));
    }

    [Fact]
    public void CopiesListsPrintsAndDeletesFilesOfACollectionItsDatabaseKeeps()
    {
        var output = Run("mkdir /c/sub", "copy /m/a.txt /c/sub", "copy /m/a.txt /c/b.txt", "delete /c/b.txt", "cat /c/sub/a.txt");
        Assert.Contains("hello", output);

        // a new shell reads the collection back from the database
        output = Run("ls -r /c");
        Assert.Matches("sub +\\|directory", output);
        Assert.Matches(" a.txt +\\|File +\\| +5\\|", output);
        Assert.DoesNotContain("b.txt", output);

        Assert.Contains("E4301-02: file \"b.txt\" not found.", Assert.ThrowsAny<Exception>(() => Run("cat /c/b.txt")).ToString());
    }

    // A folder on a written file's path stands for the folder that is there (its other files stay)
    // and is made a folder where there is none.
    [Fact]
    public void AFileWrittenBelowAFolderKeepsItsOtherFilesAndMakesAMissingFolder()
    {
        Run("mkdir /c/sub", "copy /m/a.txt /c/sub");
        var output = Run("copy /m/a.txt /c/sub/b.txt", "copy /m/a.txt /c/new/c.txt", "ls -r /c");

        Assert.Matches("sub +\\|directory[^\n]*\n[^\n]* a.txt +\\|File[^\n]*\n[^\n]* b.txt +\\|File", output);
        Assert.Matches("new +\\|directory[^\n]*\n[^\n]* c.txt +\\|File", output);
    }
}
