using System.Threading.Tasks;
using DORLERIA.Shell;
using DORLERIA.Shell.Data;
using DORLERIA.Shell.Model;
using Xunit;

namespace DRATAVELHostProgram.Tests.DORLERIA;

// The shell resets the static DORLERIA configuration, which the device certificate test sets.
[Collection("DORLERIAConfiguration")]
public class ShellTests
{
    [Fact]
    public async Task ParsesAndRunsTheExitCommand()
    {
        var shell = new DORLERIAShellProgram(); // its Dispose ends the process-wide web-socket pool

        var result = await shell.ExecuteAsync(new ShellCommandParameters { CommandText = "QUIT", WantOutput = true });

        Assert.Null(result.Error);
        Assert.True(result.SessionTerminated);
    }

    [Fact]
    public async Task TreatsACommandNoInstructionNamesAsNoOperation()
    {
        var shell = new DORLERIAShellProgram(); // its Dispose ends the process-wide web-socket pool

        var result = await shell.ExecuteAsync(new ShellCommandParameters { CommandText = "FROBNICATE now", WantOutput = true });

        Assert.Null(result.Error);
        Assert.False(result.SessionTerminated);
    }
    // One shell for both jobs: a second shell in the process cannot register its workspace under the same name.
    [Fact]
    public async Task ListsAMountedLocalFolderWithoutManifestAndCopiesCreatesAndDeletesInIt()
    {
        var folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "shell-mount-" + System.Guid.NewGuid().ToString("N"));
        System.IO.Directory.CreateDirectory(folder);
        System.IO.File.WriteAllText(System.IO.Path.Combine(folder, "a.txt"), "hello");
        var shell = new DORLERIAShellProgram(); // its Dispose ends the process-wide web-socket pool

        await shell.ExecuteAsync(new ShellCommandParameters { CommandText = "mount " + new System.Uri(folder) + " -f /nomanifest" });
        var listing = await shell.ExecuteAsync(new ShellCommandParameters { CommandText = "lscol", WantOutput = true });
        var root = await shell.ExecuteAsync(new ShellCommandParameters { CommandText = "dir /", WantOutput = true });
        var copy = await shell.ExecuteAsync(new ShellCommandParameters { CommandText = "copy /nomanifest/a.txt /nomanifest/b.txt", WantOutput = true });
        var mkdir = await shell.ExecuteAsync(new ShellCommandParameters { CommandText = "mkdir /nomanifest/sub", WantOutput = true });
        var delete = await shell.ExecuteAsync(new ShellCommandParameters { CommandText = "delete /nomanifest/a.txt", WantOutput = true });
        await shell.ExecuteAsync(new ShellCommandParameters { CommandText = "unmount /nomanifest" });

        Assert.Null(listing.Error);
        Assert.Contains("/nomanifest", listing.Content);
        Assert.Contains("nomanifest", root.Content);
        Assert.Null(copy.Error);
        Assert.Equal("hello", System.IO.File.ReadAllText(System.IO.Path.Combine(folder, "b.txt")));
        Assert.Null(mkdir.Error);
        Assert.True(System.IO.Directory.Exists(System.IO.Path.Combine(folder, "sub")));
        Assert.Null(delete.Error);
        Assert.False(System.IO.File.Exists(System.IO.Path.Combine(folder, "a.txt")));
    }

    [Fact]
    public void TheContainerOfALocalPathIsLocal()
    {
        var container = PathSpecModel.GetContainer(new PathSpecModel("out/a.txt", true));

        Assert.True(container.IsLocal);
        Assert.Equal("out", container.PathString);
    }
}
