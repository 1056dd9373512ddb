using System.Diagnostics;
using System.Xml;
using Xunit;

namespace DRATAVELHostProgram.Tests.DRATAVEL;

/// <summary>
/// Runs the host's "setup" action as a user at the console would: the answers come on standard
/// input, the configurator writes default.config in the working directory.
/// </summary>
public class RepositorySetupTests
{
    [Fact]
    public void SetupAsksTheParametersAndSavesTheConfiguration()
    {
        var directory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
        var program = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DRATAVELHostProgram.exe");
        var start = new ProcessStartInfo("mono", "\"" + program + "\" -d \"" + directory + "\" setup")
        {
            UseShellExecute = false,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            WorkingDirectory = directory,
        };

        // 1 = set up; host, display name, data directory; VDB; default catalog and backup names;
        // HTTPS; ten prompts left at their defaults; Y saves; C, 2, 1 create the self-signed
        // certificate; Q leaves the main menu.
        var answers = new[] { "1", "repo.example.invalid", "Test Repository", Path.Combine(directory, "data"), "1", "", "", "1" }
            .Concat(Enumerable.Repeat("", 10))
            .Concat(new[] { "y", "c", "2", "1", "q" });

        string output;
        using (var process = Process.Start(start))
        {
            process.StandardInput.Write(string.Join("\n", answers) + "\n");
            process.StandardInput.Close();
            output = process.StandardOutput.ReadToEnd();
            Assert.True(process.WaitForExit(60000), output);
            Assert.True(process.ExitCode == 0, output);
        }

        var config = new XmlDocument();
        config.Load(Path.Combine(directory, "default.config"));
        string Setting(string key) => config.SelectSingleNode($"/configuration/appSettings/add[@key='{key}']/@value")?.Value;

        Assert.Equal("repo.example.invalid", Setting("HostName"));
        Assert.Equal("VDB", Setting("DatabaseProvider"));
        Assert.Equal("https", Setting("Protocols"));
        Assert.Equal("DRATAVELHOSTPROGRAM", Setting("DatabaseCatalogName"));
        Assert.True(Directory.Exists(Path.Combine(directory, "data")));
        Assert.Equal("repo.example.invalid.pfx:plain:", Setting("RepositoryCertificate"));
        Assert.Contains("M5003-28", output);
        Directory.Delete(directory, true);
    }
    [Fact]
    public void SetupEndsWhenTheAnswersRunOut()
    {
        var directory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
        var program = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DRATAVELHostProgram.exe");
        var start = new ProcessStartInfo("mono", "\"" + program + "\" -d \"" + directory + "\" setup")
        {
            UseShellExecute = false,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            WorkingDirectory = directory,
        };

        using (var process = Process.Start(start))
        {
            // 1 = set up, then the input ends at the host name prompt.
            process.StandardInput.Write("1\n");
            process.StandardInput.Close();
            var output = process.StandardOutput.ReadToEndAsync();
            Assert.True(process.WaitForExit(30000), "setup still running");
            Assert.True(process.ExitCode == 0, output.Result);
            Assert.Equal(2, output.Result.Split(new[] { "M5003-29" }, StringSplitOptions.None).Length - 1);
        }
        Directory.Delete(directory, true);
    }
}
