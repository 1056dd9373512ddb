using System.Diagnostics;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using DORLERIA.Security;
using DORLERIA.Security.Data;
using DRATAVEL;
using DRATAVEL.Data;
using Xunit;

namespace DRATAVELHostProgram.Tests.DRATAVEL;

/// <summary>The host started on PostgreSQL with the publisher service, its owner the supervisor.</summary>
public sealed class PgSqlPublisherHost : IDisposable
{
    public PgSqlRepositoryHost Host { get; } = new PgSqlRepositoryHost(
        "-p RepositoryServices=cube/people-4981 -p HostName=localhost -p Supervisor={owner} -t CUBEPublisherPromiscousTlsTraceFlag");

    public void Dispose() => Host.Dispose();
}

/// <summary>
/// The publisher (cube/people-4981): a manifest a user publishes and registers at the publisher is
/// accepted, checked on its original repository and re-published by the repository itself.
/// </summary>
public class PgSqlPublisherTests : IClassFixture<PgSqlPublisherHost>, IDisposable
{
    private readonly PgSqlRepositoryHost _host;
    private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "pub-" + Guid.NewGuid().ToString("N"))).FullName;
    private readonly string _catalog = "cube_pubshell_" + Guid.NewGuid().ToString("N").Substring(0, 12);
    private string Location => "https://localhost:" + _host.Port + "/";

    public PgSqlPublisherTests(PgSqlPublisherHost fixture)
    {
        _host = fixture.Host;
        PgSqlRepositoryHost.Execute("postgres", "create database " + _catalog);
    }

    public void Dispose()
    {
        PgSqlRepositoryHost.Execute("postgres", "drop database if exists " + _catalog + " with (force)");
        Directory.Delete(_folder, true);
    }

    private static readonly string Program = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..",
        "bin", new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.Name, "net48", "DORLERIAShell.exe"));

    /// <summary>The commands as a command file of the user's shell (DORLERIAShell.exe); its exit code and output.</summary>
    private (int, string) Run(string user, params string[] commands)
    {
        var file = Path.Combine(_folder, "commands.txt");
        File.WriteAllLines(file, commands);
        var connection = "ConnectionString=Provider=PGSQL;" + PgSqlRepositoryHost.Server + ";Database=" + _catalog;
        var start = new ProcessStartInfo("mono", $"\"{Program}\" --promtls -r {Location} -u \"{Path.Combine(_host.Directory, user + ".pfx")}\" -p \"{connection}\" -f \"{file}\"")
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
    public void AUserManifestRegisteredAtThePublisherIsRepublished()
    {
        var name = "p" + Guid.NewGuid().ToString("N").Substring(0, 8);
        _host.Client(name, out var username);
        _host.Execute("insert into CUBE_USER_PRIVILEGE (UserName, PermissionLevel, CreatedTime) values (@p0, 1, now()), (@p0, 2, now()), (@p0, 3, now())", username);
        var m = Directory.CreateDirectory(Path.Combine(_folder, "m")).FullName;
        File.WriteAllText(Path.Combine(m, "a.txt"), "published " + Guid.NewGuid());

        var (code, output) = Run(name, "mount file://" + m + " -f /m", "publish -t User -rz " + Location + " /m");

        Assert.True(0 == code, output);
        // the user's manifest (pub-4381-20-02) and, under its anchor, the publisher's (20-01), attached by the repository
        Assert.Equal(1L, _host.Scalar("select count(*) from CUBE_ATTACHMENT p join CUBE_ATTACHMENT u on u.AnchorID = p.AnchorID"
            + " join CUBE_CERTIFICATE c on p.UserName = c.CommonName || '/' || c.KeyIdentifier"
            + " where c.CommonName = 'pgrepository' and p.ContentType = 'x-application/pub-4381-20-01' and u.UserName = @p0 and u.ContentType = 'x-application/pub-4381-20-02'", username));
    }

    [Fact]
    public void TheWorkspaceRecordsTheRepositoryWithItsPeopleServicePriority()
    {
        var name = "w" + Guid.NewGuid().ToString("N").Substring(0, 8);
        _host.Client(name, out var username);
        _host.Execute("insert into CUBE_USER_PRIVILEGE (UserName, PermissionLevel, CreatedTime) values (@p0, 1, now()), (@p0, 2, now()), (@p0, 3, now())", username);

        var (code, output) = Run(name, "mount", "lr -u");

        Assert.True(0 == code, output);
        // location, access, search priority 10 and feature People (1) of the people service, storage key
        Assert.Matches($"D4981-08: cube:localhost:{_host.Port} +\\|[RW]\\| +10\\|00000001\\|[A-Z0-9]{{3}}-", output);
        Assert.DoesNotContain("E4948-12", _host.Output); // the publisher's workspace, mounted at the host's start
    }

    [Fact]
    public async Task APublicationNothingPublishedIsNotAccepted()
    {
        var client = _host.Client("q" + Guid.NewGuid().ToString("N").Substring(0, 8), out var username);
        var serializer = DRATAVELFactory.GetSerializer();
        var request = new PublisherRequest { PublicationIdentifier = username, Repositories = new List<string> { Location }, ManifestKind = "UserManifest", PublicationDate = DateTime.UtcNow };

        var response = await client.Manifest(new ManifestRequest { ContentType = "cube/people-4981", Action = "register", Content = serializer.SerializeToArray(request) });

        var answer = serializer.DeserializeFromBuffer<PublisherResponse>(response.Content);
        Assert.Equal("failed", answer.Disposition);
        Assert.Contains("E4982-07", answer.ErrorMessage);
    }
}

/// <summary>The shell's trust check of a TLS certificate (DORLERIACertificateUsage.Chat).</summary>
public class ShellCertificateTrustTests
{
    [Fact]
    public void ASelfSignedCertificateIsTrustedOnceAccepted()
    {
        var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".pfx");
        DORLERIACertificateFactory.CreateCredential(new CredentialParameters { Name = "trusted", FileName = file, Password = global::Security.PasswordFactory.FromPlainText(""), OverwriteExisting = true });
        var certificate = new X509Certificate2(File.ReadAllBytes(file), "");
        File.Delete(file);
        var validator = new PfxProtectionService().Validator;

        Assert.False(validator.ShouldAccept(DORLERIACertificateUsage.Chat, certificate, null, SslPolicyErrors.RemoteCertificateChainErrors));
        // as dorleria-trust.xml or the publisher's check of an author accept it
        validator.SetAccept(certificate.GetCertHash());
        Assert.True(validator.ShouldAccept(DORLERIACertificateUsage.Chat, certificate, null, SslPolicyErrors.RemoteCertificateChainErrors));
    }
}
