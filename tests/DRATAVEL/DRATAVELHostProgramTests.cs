using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using DORLERIA.Security;
using DRATAVEL.Security;
using Xunit;

namespace DRATAVELHostProgram.Tests.DRATAVEL;

/// <summary>
/// Starts the program as the README's start command does: mono DRATAVELHostProgram.exe ….
/// </summary>
public class DRATAVELHostProgramTests
{
    private static (int Status, string Output) Run(params string[] args) => RunIn(Path.GetTempPath(), "", args);

    /// <summary>Runs the program in directory with input on its standard input, then closed.</summary>
    private static (int Status, string Output) RunIn(string directory, string input, params string[] args)
    {
        var program = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DRATAVELHostProgram.exe");
        var start = new ProcessStartInfo("mono", "\"" + program + "\" " + string.Join(" ", args))
        {
            UseShellExecute = false,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            WorkingDirectory = directory,
        };
        using (var process = Process.Start(start))
        {
            var output = process.StandardOutput.ReadToEndAsync();
            foreach (var line in input.Split('\n'))
            {
                // One line at a time, as typed: the shells read a line, then work on it.
                process.StandardInput.WriteLine(line);
                Thread.Sleep(line.StartsWith("connect") ? 8000 : 500);
            }
            process.StandardInput.Close();
            Assert.True(process.WaitForExit(90000), output.IsCompleted ? output.Result : "(running)");
            return (process.ExitCode, output.Result);
        }
    }

    /// <summary>A working directory holding NAME.pfx, the repository credential without password.</summary>
    private static string Repository(string name)
    {
        var directory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
        Credential(name, directory);
        return directory;
    }

    /// <summary>NAME.pfx in directory, without password.</summary>
    internal static global::Security.Context.ISecurityContext Credential(string name, string directory)
        => HostCertificateLoader.CreateCredential(new PfxProtectionService(), name, "cube://" + name + "/", name + ".pfx", directory);

    private static string[] Crrp(string directory, string name, params string[] more)
        => new[] { "-d", directory, "-s", name, "-p", "Protocols=crrp", "-p", $"RepositoryCertificate={name}.pfx:plain:", "-p", "DatabaseProvider=MSSQL" }.Concat(more).ToArray();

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

    [Fact]
    public void TheRelayServerPublishesTheRepositoryName()
    {
        var directory = Repository("one.example");

        var (_, output) = RunIn(directory, "", Crrp(directory, "one.example", "run"));

        Assert.Contains("crrp:one.example?r=", output);
        Directory.Delete(directory, true);
    }

    [Fact]
    public void AServiceWritesItsLogAndNamesItsMifAfterTheServiceName()
    {
        var directory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;

        // The HTTPS server stops at the database (no schema scripts), after the MIF is set up.
        var (_, output) = RunIn(directory, "", "--raas", "--service", "svc1", "-v", "-d", directory, "-p", "DatabaseProvider=MSSQL",
            "-p", "PrimaryLogEnabled=autotrace", "-t", "network", "-p", "ManagementDomain=test.invalid", "-p", "RepositoryLocalHttpPort=4822");

        Assert.True(File.Exists(Path.Combine(directory, "log.svc1.txt")), output);
        Assert.Contains("M5005-06: enable MIF support \"svc1\"", output);
        Directory.Delete(directory, true);
    }

    [Fact]
    public void TheRelayConsoleListsConnectionsAndRoutes()
    {
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        var port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        // the relay stand-in as the README starts it
        using var relay = Process.Start(new ProcessStartInfo("csharp", $"-r:DRATAVELHostProgram.exe -e 'BRIVOTEC.Relay.CubeNetRelayServer.Run(\"127.0.0.1:{port}\");'")
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
        });
        while (!(relay.StandardOutput.ReadLine() ?? "listening").Contains("listening")) { }
        var directory = Repository("one.example");

        string output;
        try { output = RunIn(directory, $"cubenet\nconnect 127.0.0.1:{port}\nconnections\nroutes\nexit\nexit", Crrp(directory, "one.example", "run", "-i")).Output; }
        finally { relay.Kill(); }

        Assert.Contains("D4851-01", output);
        Assert.Contains($"127.0.0.1:{port}", output.Substring(output.IndexOf("D4851-01")));
        Assert.Contains("D4851-02", output);
        Assert.Contains("crrp:one.exa", output.Substring(output.IndexOf("D4851-02")));
        Assert.DoesNotContain("E4850-07", output);
        Directory.Delete(directory, true);
    }
}
