using System.Threading.Tasks;
using DORLERIA.Shell;
using DORLERIA.Shell.Data;
using Xunit;

namespace DRATAVELHostProgram.Tests.DORLERIA;

public class ShellTests
{
    [Fact]
    public async Task ParsesAndRunsTheExitCommand()
    {
        using var shell = new DORLERIAShellProgram();

        var result = await shell.ExecuteAsync(new ShellCommandParameters { CommandText = "QUIT", WantOutput = true });

        Assert.Null(result.Error);
        Assert.True(result.SessionTerminated);
    }

    [Fact]
    public async Task TreatsACommandNoInstructionNamesAsNoOperation()
    {
        using var shell = new DORLERIAShellProgram();

        var result = await shell.ExecuteAsync(new ShellCommandParameters { CommandText = "FROBNICATE now", WantOutput = true });

        Assert.Null(result.Error);
        Assert.False(result.SessionTerminated);
    }
}
