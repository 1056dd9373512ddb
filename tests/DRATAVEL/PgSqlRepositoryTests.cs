using System.Data;
using System.Diagnostics;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using Common.Data;
using DORLERIA.Security;
using DORLERIA.Security.Data;
using DRATAVEL.Data;
using DRATAVEL.Exceptions;
using DRATAVEL.Network;
using DRATAVEL.Security;
using DRATAVEL.SQL;
using Xunit;

namespace DRATAVELHostProgram.Tests.DRATAVEL;

/// <summary>
/// Starts the host as the README says, on a PostgreSQL database of its own (role cube/cube on
/// 127.0.0.1, or the Npgsql connection string in CUBE_TEST_PGSQL), with a self-signed repository
/// certificate, and removes both at the end.
/// </summary>
public sealed class PgSqlRepositoryHost : IDisposable
{
    public static string Server => Environment.GetEnvironmentVariable("CUBE_TEST_PGSQL") ?? "Host=127.0.0.1;Username=cube;Password=cube";
    public int Port { get; } = FreePort();
    public string Catalog { get; } = "cube_pg_" + Guid.NewGuid().ToString("N").Substring(0, 12);
    public string Directory { get; } = System.IO.Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
    public string Location => "https://127.0.0.1:" + Port + "/";
    public string Output => _output.ToString();
    private readonly System.Text.StringBuilder _output = new System.Text.StringBuilder();
    private readonly Process _host;

    public PgSqlRepositoryHost() : this("")
    {
    }

    /// <summary>A host with more parameters (-p Name=Value ...; {owner} stands for the repository credential's user name).</summary>
    internal PgSqlRepositoryHost(string parameters)
    {
        Execute("postgres", "create database " + Catalog);
        parameters = parameters.Replace("{owner}", new PfxProtectionService().OpenCredential(CreateCredential("pgrepository")).UserName);

        var program = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DRATAVELHostProgram.exe");
        var arguments = $"\"{program}\" -s pgrepository -p RepositoryCertificate=pgrepository.pfx:plain: -p DatabaseProvider=PGSQL"
            + $" -p \"DataSource={Server}\" -p DatabaseCatalogName={Catalog} -p RepositoryLocalHttpPort={Port} {parameters} run";
        _host = Process.Start(new ProcessStartInfo("mono", arguments)
        {
            UseShellExecute = false,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            WorkingDirectory = Directory,
        });
        var listening = new TaskCompletionSource<bool>();
        _host.OutputDataReceived += (s, e) =>
        {
            lock (_output) _output.AppendLine(e.Data);
            if (e.Data == null || e.Data.Contains("M4985-24")) listening.TrySetResult(e.Data != null);
        };
        _host.BeginOutputReadLine();
        if (!(listening.Task.Wait(120000) && listening.Task.Result))
        {
            var output = Output;
            Dispose();
            Assert.Fail(output);
        }

        // The host's certificate is self-signed, accepted as the shell accepts it after asking.
        _validation = ServicePointManager.ServerCertificateValidationCallback;
        ServicePointManager.ServerCertificateValidationCallback = (s, c, ch, e) => true;
    }

    private readonly System.Net.Security.RemoteCertificateValidationCallback _validation;

    public static Func<IDbConnection> Connect(string catalog)
    {
        DbProviderDetector.DetectDrivers();
        return DbConnectionFactory.GetConnectionFactory("Provider=PGSQL;" + Server + ";Database=" + catalog);
    }

    public void Execute(string sql, params object[] values) => Execute(Catalog, sql, values);

    public static void Execute(string catalog, string sql, params object[] values)
    {
        using (var connection = Connect(catalog)())
        using (var command = connection.CreateCommand())
        {
            command.CommandText = sql;
            for (int i = 0; i < values.Length; ++i)
                command.AddParameter("@p" + i, values[i]);
            command.ExecuteNonQuery();
        }
    }

    public object Scalar(string sql, params object[] values)
    {
        using (var connection = Connect(Catalog)())
        using (var command = connection.CreateCommand())
        {
            command.CommandText = sql;
            for (int i = 0; i < values.Length; ++i)
                command.AddParameter("@p" + i, values[i]);
            return command.ExecuteScalar();
        }
    }

    /// <summary>A client certificate of a new user, and the name the repository knows it by.</summary>
    public CubeHttpClient Client(string name, out string username)
    {
        var credential = new PfxProtectionService().OpenCredential(CreateCredential(name));
        username = credential.UserName;
        return new CubeHttpClient { Location = Location, Credential = credential };
    }

    /// <summary>A self-signed credential saved as name.pfx without password.</summary>
    private X509Certificate2 CreateCredential(string name)
    {
        var file = Path.Combine(Directory, name + ".pfx");
        DORLERIACertificateFactory.CreateCredential(new CredentialParameters { Name = name, FileName = file, Password = global::Security.PasswordFactory.FromPlainText("") });
        // read back as the host's PfxProtectionService reads it
        var read = new X509Certificate2Collection();
        read.Import(File.ReadAllBytes(file), "", X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
        return read[0];
    }

    /// <summary>The first port of 4811-4819 that can be bound (a previous run's may still wait to close).</summary>
    private static int FreePort()
    {
        foreach (var port in Enumerable.Range(4811, 9))
            try
            {
                var probe = new System.Net.Sockets.TcpListener(IPAddress.Any, port);
                probe.Start();
                probe.Stop();
                return port;
            }
            catch (System.Net.Sockets.SocketException)
            {
            }
        throw new InvalidOperationException("no free port in 4811-4819");
    }

    public void Dispose()
    {
        ServicePointManager.ServerCertificateValidationCallback = _validation;
        if (!_host.HasExited)
        {
            _host.StandardInput.WriteLine();
            if (!_host.WaitForExit(20000))
                _host.Kill();
        }
        NpgsqlClearPools();
        Execute("postgres", "drop database if exists " + Catalog);
        System.IO.Directory.Delete(Directory, true);
    }

    // pooled connections of this process would keep the database open
    private static void NpgsqlClearPools()
        => Type.GetType("Npgsql.NpgsqlConnection, Npgsql").GetMethod("ClearAllPools").Invoke(null, null);
}

[CollectionDefinition("PGSQL host")]
public class PgSqlRepositoryCollection : ICollectionFixture<PgSqlRepositoryHost>
{
}

[Collection("PGSQL host")]
public class PgSqlRepositoryTests
{
    private readonly PgSqlRepositoryHost _host;

    public PgSqlRepositoryTests(PgSqlRepositoryHost host) => _host = host;

    private static string NewName() => "u" + Guid.NewGuid().ToString("N").Substring(0, 8);

    /// <summary>A user granted Read and Write through the group it is a member of.</summary>
    private CubeHttpClient Writer()
    {
        var client = _host.Client(NewName(), out var username);
        _host.Execute("insert into CUBE_USER_GROUP (GroupURI, MemberName, CreatedTime) values ('group:writers', @p0, now())", username);
        _host.Execute("insert into CUBE_USER_PRIVILEGE (UserName, PermissionLevel, CreatedTime) values ('group:writers', 1, now()), ('group:writers', 2, now()) on conflict do nothing");
        return client;
    }

    private DRATAVELDatabaseAccessor Accessor() => new DRATAVELDatabaseAccessor(PgSqlRepositoryHost.Connect(_host.Catalog), new AuthorizationTicket { UserName = "tester" });

    [Fact]
    public async Task StatusAnswersFromTheDatabase()
    {
        var response = await _host.Client(NewName(), out var username).Status();

        var storage = response.Items.OfType<StorageStatus>().Single();
        Assert.Equal(_host.Catalog, storage.StorageName);
        Assert.Equal(32, storage.StorageKey.Length);
        Assert.Equal(_host.Scalar("select CommonName || '/' || KeyIdentifier from CUBE_CERTIFICATE where CommonName = 'pgrepository'"), response.Items.OfType<RepositoryStatus>().Single().Owner);
        Assert.Equal(username, response.Items.OfType<SessionStatus>().Single().UserName);
    }

    [Fact]
    public async Task PutStoresTwoStreamsAndGetReturnsEachByteForByte()
    {
        var client = Writer();
        var first = new byte[] { 1, 2, 3, 4, 5 };
        var second = Guid.NewGuid().ToByteArray();

        var keys = new[] { await client.Put(new MemoryStream(first)), await client.Put(new MemoryStream(second)) };

        foreach (var (key, content) in keys.Zip(new[] { first, second }, (k, c) => (k, c)))
            using (var stream = await client.Get(key))
            {
                var read = new MemoryStream();
                stream.CopyTo(read);
                Assert.Equal(content, read.ToArray());
            }
        Assert.Equal(5L, _host.Scalar("select ContentLength from CUBE_CONTENT where ContentKey = @p0", keys[0]));
    }

    [Fact]
    public async Task HeadTellsAStoredFromAMissingKey()
    {
        var client = Writer();
        var key = await client.Put(new MemoryStream(new byte[] { 9, 8, 7 }));

        Assert.True(await client.Head(key));
        Assert.False(await client.Head(new byte[32]));
    }

    [Fact]
    public void OptionsAnswersTheUserAndRefusesAnUnsupportedVersion()
    {
        HttpWebResponse Options(string version)
        {
            var request = (HttpWebRequest)WebRequest.Create(_host.Location);
            request.Method = "OPTIONS";
            request.Headers.Add("X-CubeAPIVersion", version);
            try { return (HttpWebResponse)request.GetResponse(); }
            catch (WebException x) { return (HttpWebResponse)x.Response; }
        }

        using (var response = Options("2.0.0"))
        {
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("anonymous", response.Headers["X-Cube-UserName"]);
        }
        using (var response = Options("1.0"))
            Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
    }

    [Fact]
    public async Task PutWithoutWritePermissionIsRefused()
    {
        var client = _host.Client(NewName(), out _);

        var error = await Assert.ThrowsAnyAsync<Exception>(() => client.Put(new MemoryStream(new byte[] { 1 })));

        Assert.Contains("access denied", error.ToString());
    }

    [Fact]
    public void AnAccessTokenIsVerifiedOnceAndEndsWhenItExpires()
    {
        var db = Accessor();
        var verifier = Guid.NewGuid().ToByteArray();
        var token = Guid.NewGuid().ToString("N");
        var user = NewName();
        db.AuthRequest(verifier, token, new AuthRequestParameters { UserName = user, KeyIdentifier = "K1", IsTrustedName = true, ClientIP = "127.0.0.1" });

        Assert.Equal(token, db.AuthValidate(verifier).AccessToken);
        Assert.Throws<ApplicationException>(() => db.AuthValidate(verifier));
        Assert.Equal(user, db.AuthCheck(token).UserName);

        _host.Execute("update CUBE_ACCESS_TOKEN set Expires = now() at time zone 'utc' - interval '1 second' where AccessToken = @p0", token);
        Assert.Throws<CubeAuthenticationException>(() => db.AuthCheck(token));
    }

    [Fact]
    public void PermissionsAreCollectedOverNestedGroupsOnce()
    {
        var user = NewName();
        var (inner, outer) = ("group:" + NewName(), "group:" + NewName());
        _host.Execute("insert into CUBE_USER_GROUP (GroupURI, MemberName, CreatedTime) values (@p0, @p1, now()), (@p2, @p0, now()), (@p0, @p2, now())", inner, user, outer);
        _host.Execute("insert into CUBE_USER_GROUP (GroupURI, MemberName, CreatedTime, NotAfter) values ('group:expired', @p0, now(), now() - interval '1 day')", user);
        _host.Execute("insert into CUBE_USER_PRIVILEGE (UserName, PermissionLevel, CreatedTime) values (@p0, 1, now()), (@p1, 3, now()), ('group:expired', 9, now()) on conflict do nothing", user, outer);

        var info = Accessor().PermissionsRead(user);

        Assert.Equal(new[] { PermissionLevel.Read, PermissionLevel.Attach }, info.Permissions.OrderBy(p => p).ToArray());
        Assert.Equal(new[] { inner, outer, user }.OrderBy(n => n).ToArray(), info.GroupURIs.OrderBy(n => n).ToArray());
    }

    [Fact]
    public void AFailedJobFetchEndsTheSynchronizeWaitingForIt()
    {
        DbProviderDetector.DetectDrivers();
        var server = new DRATAVELWebServer { ConnectionString = "Provider=PGSQL;" + PgSqlRepositoryHost.Server + ";Database=cube_pg_missing" };
        server.Dispatcher.JobManager.Start();

        var synchronized = server.Dispatcher.JobManager.Synchronize();

        Assert.True(((IAsyncResult)synchronized).AsyncWaitHandle.WaitOne(30000));
        Assert.True(synchronized.IsFaulted);
    }

    [Fact]
    public void AnErrorRowBecomesACubeDatabaseException()
    {
        var error = Assert.Throws<CubeDatabaseException>(() => Accessor().ConfigurationControl(new ConfigurationRequest { Action = (ConfigurationAction)9 }));

        Assert.Contains("E5013-21", error.Message);
    }
}
