using System.Diagnostics;
using Xunit;

namespace DRATAVELHostProgram.Tests.DRATAVEL;

/// <summary>
/// Starts the program as the README's start command does: mono DRATAVELHostProgram.exe ….
/// </summary>
public class DRATAVELHostProgramTests
{
    private static (int Status, string Output) Run(params string[] args)
    {
        var program = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DRATAVELHostProgram.exe");
        var start = new ProcessStartInfo("mono", "\"" + program + "\" " + string.Join(" ", args))
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            WorkingDirectory = Path.GetTempPath(),
        };
        using (var process = Process.Start(start))
        {
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return (process.ExitCode, output);
        }
    }

    [Fact]
    public void ConfigPrintsAPropertyGivenOnTheCommandLine()
    {
        var (status, output) = Run("config", "-p", "RepositoryName=alpha");
        Assert.True(status == 0, output);
        Assert.Contains("RepositoryName: \"alpha\"", output);

        (status, output) = Run("frobnicate");
        Assert.Equal(7, status);
        Assert.Contains("E4834-04", output);
    }
}
