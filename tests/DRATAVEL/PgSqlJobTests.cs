using System.Data;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using DRATAVEL.Data;
using DRATAVEL.Jobs;
using DRATAVEL.Network;
using DRATAVEL.Network.Abstract;
using Xunit;

namespace DRATAVELHostProgram.Tests.DRATAVEL;

/// <summary>
/// The job manager of the host started on PostgreSQL: jobs scheduled in the database run on the
/// next STATUS (which synchronizes the manager) and are reported.
/// </summary>
[Collection("PGSQL host")]
public class PgSqlJobTests
{
    private readonly PgSqlRepositoryHost _host;

    public PgSqlJobTests(PgSqlRepositoryHost host) => _host = host;

    private void Schedule(string jobtype, int subject)
        => _host.Execute("insert into CUBE_JOB (JobType, SubjectID, DueTime, CreatedTime) values (@p0, @p1, now() at time zone 'utc', now() at time zone 'utc')", jobtype, subject);

    private async Task<byte[]> Put(CubeHttpClient client, string text)
        => await client.Put(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(text)));

    /// <summary>A policy of its own that holds the streams (active retentions, 19011).</summary>
    private int Retain(params byte[][] keys)
    {
        var policy = (int)_host.Scalar("insert into CUBE_POLICY (PolicyKey, PolicyOwner, StorageGroup, CreatedTime, ModifiedTime, RTS) values (@p0, 'jobs', '', now(), now(), now() at time zone 'utc') returning PolicyID", Guid.NewGuid().ToByteArray());
        foreach (var key in keys)
            _host.Execute("insert into CUBE_RETENTION (PolicyID, ItemKey, ItemKind, RetentionDisposition, StartTime, RTS) values (@p0, @p1, 1, 19011, now(), now() at time zone 'utc')", policy, key);
        return policy;
    }

    private CubeHttpClient Writer()
    {
        var client = _host.Client("j" + Guid.NewGuid().ToString("N").Substring(0, 8), out var username);
        _host.Execute("insert into CUBE_USER_PRIVILEGE (UserName, PermissionLevel, CreatedTime) values (@p0, 1, now()), (@p0, 2, now())", username);
        return client;
    }

    [Fact]
    public async Task PolicyCollectEndsRetentionsAndCleansUpTheirContent()
    {
        var client = Writer();
        var key = await Put(client, "collected " + Guid.NewGuid());
        var key2 = await Put(client, "collected too " + Guid.NewGuid());
        var kept = await Put(client, "kept " + Guid.NewGuid());
        var attached = await Put(client, "attached " + Guid.NewGuid());
        var policy = Retain(key, key2, kept, attached);
        // an anchor's attachment refers to the third stream
        _host.Execute("insert into CUBE_ANCHOR (AnchorKey, AnchorKey20, CreatedTime, ModifiedTime, RTS) values (@p0, '', now(), now(), now())", Guid.NewGuid().ToByteArray());
        _host.Execute("insert into CUBE_ATTACHMENT (AttachmentKey, AttachmentKey20, AnchorID, ContentKey, ContentType, ContentIndex, UserName, InsertTime, UpdateTime, RTS)"
            + " select @p0, '', max(AnchorID), @p1, '', '', 'jobs', now(), now(), now() from CUBE_ANCHOR", Guid.NewGuid().ToByteArray(), attached);
        _host.Execute("update CUBE_RETENTION set EndTime = now() at time zone 'utc' - interval '1 minute' where ItemKey in (@p0, @p1, @p2)", key, key2, attached);
        Schedule("PolicyCollect", policy);

        await client.Status();

        // the collect job and the cleanup it scheduled both ran, and succeeded (1)
        Assert.Equal(1L, _host.Scalar("select count(*) from CUBE_JOB where JobType = 'PolicyCollect' and SubjectID = @p0 and Disposition = 1", policy));
        Assert.Equal(1, _host.Scalar("select Disposition from CUBE_JOB j join CUBE_CONTENT c on c.ContentID = j.SubjectID where j.JobType = 'ContentCleanup' and c.ContentKey = @p0", key));
        Assert.Equal(1L, _host.Scalar("select count(*) from CUBE_RETENTION_HISTORY where ItemKey = @p0", key));
        Assert.Equal("Cleanup", _host.Scalar("select LastEvent from CUBE_CONTENT where ContentKey = @p0", key));
        Assert.False(await client.Head(key));
        Assert.False(await client.Head(key2));
        Assert.True(await client.Head(kept));
        Assert.True(await client.Head(attached));
    }

    [Fact]
    public async Task ContentCleanupOfRetainedContentIsReportedAsError()
    {
        var client = Writer();
        var key = await Put(client, "retained " + Guid.NewGuid());
        Retain(key);
        var content = (int)_host.Scalar("select ContentID from CUBE_CONTENT where ContentKey = @p0", key);
        Schedule("ContentCleanup", content);

        await client.Status();

        Assert.Equal(2, _host.Scalar("select Disposition from CUBE_JOB where JobType = 'ContentCleanup' and SubjectID = @p0", content));
        Assert.Contains("E4918-13", (string)_host.Scalar("select ErrorMessage from CUBE_JOB_HISTORY where JobType = 'ContentCleanup' and SubjectID = @p0", content));
        Assert.True(await client.Head(key));
    }

    /// <summary>A dispatcher whose database connection waits for the gate, then is the given one or fails.</summary>
    private class GatedDispatcher : RealProxy
    {
        public readonly ManualResetEventSlim Gate = new ManualResetEventSlim();
        private readonly Func<IDbConnection> _connect;

        public GatedDispatcher(Func<IDbConnection> connect = null) : base(typeof(IWebDispatcher)) => _connect = connect;

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            Gate.Wait();
            return _connect == null ? new ReturnMessage(new InvalidOperationException("no database"), call)
                : new ReturnMessage(_connect(), null, 0, call.LogicalCallContext, call);
        }
    }

    [Fact]
    public void DisposeWaitsForTheFetchUnderWay()
    {
        var dispatcher = new GatedDispatcher();
        var manager = new CUBE4453JobManager((IWebDispatcher)dispatcher.GetTransparentProxy());
        manager.Start();

        var disposed = Task.Run(() => manager.Dispose());

        Assert.False(disposed.Wait(500));
        dispatcher.Gate.Set();
        Assert.True(disposed.Wait(10000));
    }

    [Fact]
    public void ASynchronizeWaitingWhenTheManagerIsDisposedFails()
    {
        var dispatcher = new GatedDispatcher(PgSqlRepositoryHost.Connect(_host.Catalog));
        var manager = new CUBE4453JobManager((IWebDispatcher)dispatcher.GetTransparentProxy());
        manager.Start();
        var synchronized = manager.Synchronize();

        var disposed = Task.Run(() => manager.Dispose());
        dispatcher.Gate.Set();

        Assert.True(disposed.Wait(10000));
        Assert.True(((IAsyncResult)synchronized).AsyncWaitHandle.WaitOne(10000));
        Assert.True(synchronized.IsFaulted);
    }

    [Fact]
    public async Task BackupTriggerRunsTheBackupOfAReadyBackup()
    {
        var client = Writer();
        Retain(await Put(client, "backed up " + Guid.NewGuid()));
        var file = Path.Combine(_host.Directory, "triggered.bup");
        _host.Execute("insert into CUBE_BACKUP (BackupLabel, MediaURI, Disposition, CreatedTime, ModifiedTime) values ('triggered', @p0, 2, now(), now())", file);
        Schedule("BackupTriggerJob", 0);

        await client.Status();

        Assert.Equal(1L, _host.Scalar("select count(*) from CUBE_JOB j join CUBE_BACKUP b on b.BackupID = j.SubjectID where j.JobType = 'BackupReplicationJob' and j.Disposition = 1 and b.BackupLabel = 'triggered'"));
        Assert.Equal((int)BackupDisposition.Completed, _host.Scalar("select Disposition from CUBE_BACKUP where BackupLabel = 'triggered'"));
        Assert.True(new FileInfo(file).Length > 0);
    }

    [Fact]
    public async Task ABackupThatCannotBeWrittenIsReportedFailed()
    {
        var client = Writer();
        Retain(await Put(client, "not backed up " + Guid.NewGuid()));
        var file = Path.Combine(_host.Directory, "missing", "failed.bup");
        _host.Execute("insert into CUBE_BACKUP (BackupLabel, MediaURI, Disposition, CreatedTime, ModifiedTime) values ('failed', @p0, 2, now(), now())", file);
        Schedule("BackupTriggerJob", 0);

        await client.Status();

        Assert.Equal((int)BackupDisposition.Failed, _host.Scalar("select Disposition from CUBE_BACKUP where BackupLabel = 'failed'"));
        Assert.Contains("failed.bup", (string)_host.Scalar("select ErrorMessage from CUBE_BACKUP where BackupLabel = 'failed'"));
    }

    [Fact]
    public async Task AFreshHostRestoresTheRepositoryFromTheBackupFile()
    {
        var client = Writer();
        var text = "restored " + Guid.NewGuid();
        var key = await Put(client, text);
        Retain(key);
        // the backup the host registered on its first start, written by its backup job
        var file = (string)_host.Scalar("update CUBE_BACKUP set Disposition = 2 where BackupLabel = '$default' returning MediaURI");
        Assert.Equal(Path.Combine(_host.Directory, _host.Catalog + ".bup"), file);
        Schedule("BackupTriggerJob", 0);
        await client.Status();

        // a new database, the backup file and the stream store of the first host
        using (var restored = new PgSqlRepositoryHost($"-p DatabaseBackupFileName={file} -p LocalCacheDirectory={_host.Directory}"))
        {
            Assert.Contains("M4726-14: CUBE storage RESTORE completed.", restored.Output);
            Assert.Equal(_host.Scalar("select ValueKey from CUBE_CONFIGURATION where ConfigurationKey = 'StorageKey'"),
                restored.Scalar("select ValueKey from CUBE_CONFIGURATION where ConfigurationKey = 'StorageKey'"));
            Assert.Equal(1L, restored.Scalar("select count(*) from CUBE_RETENTION where ItemKey = @p0", key));

            var reader = new PgSqlJobTests(restored).Writer();
            using (var stream = await reader.Get(key))
                Assert.Equal(text, new StreamReader(stream).ReadToEnd());
        }
    }
}
