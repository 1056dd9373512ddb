using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using Common;
using Common.Logging;
using DORLERIA.Shell;
using Xunit;

namespace DRATAVELHostProgram.Tests.DORLERIA;

// The shell run as DORLERIAShell.exe runs it: a new program, Run with the command line, the log as its output.
[Collection("DORLERIAConfiguration")]
public class ShellRunTests
{
    private class CollectingFollower : ILogFollower
    {
        public readonly ConcurrentQueue<string> Headers = new();
        public void Submit(ILogMessage message, LogMessageSubmitOptions options) => Headers.Enqueue(message.Header);
    }

    private static readonly CollectingFollower Output = new();

    private readonly string _folder = Path.Combine(Path.GetTempPath(), "shell-run-" + Guid.NewGuid().ToString("N"));

    public ShellRunTests()
    {
        LogContext.Default.AddFollower(Output);
        Directory.CreateDirectory(Path.Combine(_folder, "m", "sub"));
        Directory.CreateDirectory(Path.Combine(_folder, "out"));
        File.WriteAllText(Path.Combine(_folder, "m", "a.txt"), "hello");
    }

    private string M(params string[] names) => Path.Combine(new[] { _folder, "m" }.Concat(names).ToArray());

    // Mounts the folder's m at /m, then runs the commands as a command file; returns the output.
    private string Run(params string[] commands)
    {
        var file = Path.Combine(_folder, Guid.NewGuid().ToString("N") + ".txt");
        File.WriteAllLines(file, new[] { "mount " + new Uri(M()) + " -f /m" }.Concat(commands));
        global::DORLERIA.Shell.DORLERIAWorkspaceManager.Clear(); // a shell of an earlier test registered its workspace under the same key
        var before = Output.Headers.Count;
        Assert.Equal(0, new DORLERIAShellProgram().Run("-f", file));
        return string.Join("\n", Output.Headers.Skip(before));
    }

    private string RunFails(params string[] commands) =>
        Assert.ThrowsAny<Exception>(() => Run(commands)).ToString();

    [Fact]
    public void PrintsTheOptionsTheCommandsAndACommandsUsage()
    {
        var before = Output.Headers.Count;
        Assert.Equal(0, new DORLERIAShellProgram().Run("-?"));
        global::DORLERIA.Shell.DORLERIAWorkspaceManager.Clear();
        Assert.Equal(0, new DORLERIAShellProgram().Run("help"));
        global::DORLERIA.Shell.DORLERIAWorkspaceManager.Clear();
        Assert.Equal(0, new DORLERIAShellProgram().Run("help", "mv"));
        global::DORLERIA.Shell.DORLERIAWorkspaceManager.Clear();
        Assert.Equal(0, new DORLERIAShellProgram().Run("help", "move"));

        var output = string.Join("\n", Output.Headers.Skip(before));
        Assert.Contains("Usage: shell [options] [command ...]", output);
        Assert.Contains("DORLERIA shell commands", output);
        Assert.Contains("M4423-01: help topic \"mv\" unavailable.", output);
        Assert.Contains("Usage: copy|move ", output);
    }

    [Fact]
    public void ListsPrintsAndDescribesTheFilesOfAMountedFolder()
    {
        var output = Run("lscol", "ls /m", "cat /m/a.txt", "info /m/a.txt", "checksum /m/a.txt");

        Assert.Contains(new Uri(M()).ToString(), output);
        Assert.Contains("-- listing of \"/m\":", output);
        Assert.Contains("hello", output);
        Assert.Contains("FileSize: 5", output);
        Assert.Contains("2CF24DBA5FB0A30E26E83B2AC5B9E29E1B161E5C1FA7425E73043362938B9824", output); // SHA-256 of hello
    }

    [Fact]
    public void CopiesAFileIntoAFolderUnderItsNameAndRefusesToCopyItOverItself()
    {
        Run("copy /m/a.txt /m/sub");
        var error = RunFails("copy /m/a.txt /m");

        Assert.Equal("hello", File.ReadAllText(M("sub", "a.txt")));
        Assert.Contains("E5120-12", error);
    }

    [Fact]
    public void MovesAFileIntoALocalFolderAndDeletesTheSource()
    {
        Run("move /m/a.txt -ld " + Path.Combine(_folder, "out"));

        Assert.Equal("hello", File.ReadAllText(Path.Combine(_folder, "out", "a.txt")));
        Assert.False(File.Exists(M("a.txt")));
    }

    [Fact]
    public void WritesAndAppendsToAFile()
    {
        Run("write /m/w.txt one", "write -a /m/w.txt two");

        Assert.Equal("one\r\ntwo\r\n", File.ReadAllText(M("w.txt")));
    }

    [Fact]
    public void TheDeleteOfAMissingFileAndAUserExportWithoutRepositoryFailWithTheirErrors()
    {
        Assert.Contains("E4496-26", RunFails("del /m/nothere.txt"));
        Assert.Contains("E4959-01", RunFails("user-export"));
    }

    [Fact]
    public void ShowsTheWebSocketPoolAndTheWorkspaceLocks()
    {
        var output = Run("wspool", "locks");

        Assert.Contains("D4557-03: web-socket pool status:", output);
        Assert.Contains("D4609-31: workspace lock status:", output);
    }
}
