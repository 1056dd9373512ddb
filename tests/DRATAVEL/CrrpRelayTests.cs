using System.Diagnostics;
using DRATAVEL.Network;
using Xunit;

namespace DRATAVELHostProgram.Tests.DRATAVEL;

/// <summary>
/// The relay stand-in and the host started as the README says (the host on a PostgreSQL database
/// of its own, CRRP to the relay), and a client in this process that finds the host through the relay.
/// </summary>
public class CrrpRelayTests
{
    static CrrpRelayTests()
    {
        // As the other tests of adapters in this process: the automatic default key, once made,
        // could not be replaced by theirs.
        global::BRIVOTEC.Network.Logical.NetworkAddressManager.Security.SetDefaultKey(System.Security.Cryptography.RSA.Create(2048));
    }

    private static Process Start(string file, string arguments, string directory, string awaited, System.Text.StringBuilder output)
    {
        var process = Process.Start(new ProcessStartInfo(file, arguments)
        {
            UseShellExecute = false,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            WorkingDirectory = directory,
        });
        var seen = new TaskCompletionSource<bool>();
        process.OutputDataReceived += (s, e) =>
        {
            lock (output) output.AppendLine(e.Data);
            if (e.Data == null || e.Data.Contains(awaited)) seen.TrySetResult(e.Data != null);
        };
        process.BeginOutputReadLine();
        var started = seen.Task.Wait(120000) && seen.Task.Result;
        if (!started && !process.HasExited) process.Kill();
        lock (output) Assert.True(started, output.ToString());
        return process;
    }

    [Fact]
    public async Task AClientFindsTheHostThroughTheRelayAuthenticatesAndStoresAndReadsAStream()
    {
        var bin = AppDomain.CurrentDomain.BaseDirectory;
        var directory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
        var catalog = "cube_crrp_" + Guid.NewGuid().ToString("N").Substring(0, 12);
        // the first port of 4860-4869 that can be bound
        var port = Enumerable.Range(4860, 10).First(p =>
        {
            try { var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, p); probe.Start(); probe.Stop(); return true; }
            catch (System.Net.Sockets.SocketException) { return false; }
        });
        var (relayoutput, hostoutput) = (new System.Text.StringBuilder(), new System.Text.StringBuilder());
        PgSqlRepositoryHost.Execute("postgres", "create database " + catalog);
        DRATAVELHostProgramTests.Credential("crrp1.example", directory);

        var relay = Start("csharp", $"-r:DRATAVELHostProgram.exe -e 'BRIVOTEC.Relay.CubeNetRelayServer.Run(\"127.0.0.1:{port}\");'", bin, "listening", relayoutput);
        var host = default(Process);
        try
        {
            host = Start("mono", $"\"{Path.Combine(bin, "DRATAVELHostProgram.exe")}\" -s crrp1.example -p RepositoryCertificate=crrp1.example.pfx:plain:"
                + $" -p Protocols=crrp -p CubeNetRelayEndpoints=127.0.0.1:{port} -p DatabaseProvider=PGSQL -p \"DataSource={PgSqlRepositoryHost.Server}\""
                + $" -p DatabaseCatalogName={catalog} -t network run", directory, "R5170-03: service publication completed", hostoutput);
            var location = $"crrp:crrp1.example?r=127.0.0.1:{port}";
            var credential = DRATAVELHostProgramTests.Credential("client.example", directory);
            var client = new CubeNetClient { Location = location, Credential = credential };
            // A DORLERIA shell of another test in this process leaves its trust check of peers'
            // keys subscribed, which would refuse the relay; as in a process of its own, the
            // client accepts it.
            global::BRIVOTEC.Network.Logical.NetworkAddressManager.AddressValidationHandler += AcceptPeer;

            var status = await client.Status();
            Assert.Equal(catalog, status.Items.OfType<global::DRATAVEL.Data.StorageStatus>().Single().StorageName);
            // P4759 gave the client a ticket: the host knows it by its certificate's name.
            Assert.StartsWith("client.example/", status.UPN);

            // Without a certificate there is no ticket, and the host refuses the anonymous write.
            var error = await Assert.ThrowsAnyAsync<Exception>(() => new CubeNetClient { Location = location }.Put(new MemoryStream(new byte[] { 1 })));
            Assert.Contains("E4265-28: CUBE access Write denied to \"anonymous\"", error.ToString());

            PgSqlRepositoryHost.Execute(catalog, "insert into CUBE_USER_PRIVILEGE (UserName, PermissionLevel, CreatedTime) values (@p0, 1, now()), (@p0, 2, now())", status.UPN);
            var content = Guid.NewGuid().ToByteArray();
            var key = await client.Put(new MemoryStream(content));
            var read = new MemoryStream();
            (await client.Get(key)).CopyTo(read);
            Assert.Equal(content, read.ToArray());
        }
        finally
        {
            global::BRIVOTEC.Network.Logical.NetworkAddressManager.AddressValidationHandler -= AcceptPeer;
            host?.StandardInput.WriteLine();
            if (host != null && !host.WaitForExit(20000)) host.Kill();
            relay.Kill();
            Type.GetType("Npgsql.NpgsqlConnection, Npgsql").GetMethod("ClearAllPools").Invoke(null, null);
            PgSqlRepositoryHost.Execute("postgres", "drop database if exists " + catalog);
            Directory.Delete(directory, true);
        }
    }

    [Fact]
    public void TheRepositoryDriversClientWithoutAProtectionServiceAcceptsNoHostCertificate()
    {
        var directory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
        try
        {
            var host = global::Security.Context.SecurityContextExtensions.GetX509Certificate2(DRATAVELHostProgramTests.Credential("crrp2.example", directory));
            // a security context without the protection service (here none): nothing can check the host
            var client = (CubeNetClient)global::DORLERIA.Drivers.CUBE.CubeClientFactory.CreateClient("crrp:crrp2.example?r=127.0.0.1:4860", null, false, null);

            Assert.False(client.Validate(host, "consensus-member"));
        }
        finally
        {
            Directory.Delete(directory, true);
        }
    }

    private static void AcceptPeer(object sender, global::BRIVOTEC.Network.Logical.Data.AddressValidationEventArgs args) => args.Accept();
}
