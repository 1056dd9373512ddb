using System.Security.Cryptography;
using System.Text;
using DRATAVEL.Data;
using DRATAVEL.Network;
using DRATAVEL.Replication;
using DRATAVEL.Security;
using DRATAVEL.SQL;
using Xunit;
using ISecurityContext = global::Security.Context.ISecurityContext;
using SignerReference = global::Security.Context.SignerReference;

namespace DRATAVELHostProgram.Tests.DRATAVEL;

/// <summary>
/// ATTACH, QUERY, RETAIN, SUBSCRIBE, MANIFEST, PULL and PUSH of the host started on PostgreSQL,
/// through CubeHttpClient.
/// </summary>
[Collection("PGSQL host")]
public class PgSqlRepositoryApiTests
{
    private readonly PgSqlRepositoryHost _host;

    public PgSqlRepositoryApiTests(PgSqlRepositoryHost host) => _host = host;

    /// <summary>A new user holding the permissions given.</summary>
    private CubeHttpClient User(out string username, params PermissionLevel[] permissions) => User(_host, out username, permissions);

    private static CubeHttpClient User(PgSqlRepositoryHost host, out string username, params PermissionLevel[] permissions)
    {
        var client = host.Client("u" + Guid.NewGuid().ToString("N").Substring(0, 8), out username);
        foreach (var permission in permissions)
            host.Execute("insert into CUBE_USER_PRIVILEGE (UserName, PermissionLevel, CreatedTime) values (@p0, @p1, now())", username, (int)permission);
        return client;
    }

    private static byte[] NewKey() => Guid.NewGuid().ToByteArray().Concat(Guid.NewGuid().ToByteArray()).ToArray();

    private static AttachParameters Attachment(string text, string type = "text/plain", string index = "1")
    {
        var content = Encoding.UTF8.GetBytes(text);
        return new AttachParameters { ContentKey = SHA256.Create().ComputeHash(content), ContentType = type, Index = index, Content = content };
    }

    private static async Task<string[]> Query(CubeHttpClient client, byte[] anchor, QueryParameters p)
    {
        var response = await client.Query(new QueryRequest { AnchorKey = anchor, Parameters = p });
        return (response.Attachments ?? new List<AttachResult>()).Select(a => Encoding.UTF8.GetString(a.Content)).ToArray();
    }

    private static RetentionParameters Policy(string name, RetentionAction action = RetentionAction.Undefined) => new RetentionParameters { PolicyName = name, ActionCode = action };

    private static ManifestRequest Manifest(string contenttype, string xml) => new ManifestRequest { ContentType = contenttype, Content = Encoding.UTF8.GetBytes(xml) };

    [Fact]
    public async Task AttachThenQueryReturnsTheAnchorsAttachmentsInOrder()
    {
        var client = User(out _, PermissionLevel.Read, PermissionLevel.Attach);
        var (anchor, other) = (NewKey(), NewKey());

        var first = await client.Attach(anchor, Attachment("one"));
        await client.Attach(anchor, Attachment("two", index: "2"));
        await client.Attach(other, Attachment("elsewhere"));
        var again = await client.Attach(anchor, Attachment("one"));

        Assert.Equal(AttachDisposition.NEW, first.Results.Single().Disposition);
        Assert.Equal(AttachDisposition.UPDATE, again.Results.Single().Disposition);
        Assert.Equal(new[] { "two", "one" }, await Query(client, anchor, new QueryParameters()));
        Assert.Equal(new[] { "elsewhere" }, await Query(client, other, null));
    }

    [Fact]
    public async Task QueryKeepsToItsTimeWindowDirectionCountAndContentType()
    {
        var client = User(out _, PermissionLevel.Read, PermissionLevel.Attach);
        var anchor = NewKey();
        var times = new List<DateTime>();
        foreach (var text in new[] { "a", "b", "c" })
            times.Add((await client.Attach(anchor, Attachment(text, index: text))).Results.Single().UpdateTime);
        await client.Attach(anchor, Attachment("d", "text/other"));

        Assert.Equal(new[] { "b", "c", "d" }, await Query(client, anchor, new QueryParameters { After = times[0] }));
        Assert.Equal(new[] { "a", "b" }, await Query(client, anchor, new QueryParameters { Before = times[2] }));
        Assert.Equal(new[] { "d", "c", "b", "a" }, await Query(client, anchor, new QueryParameters { Direction = QueryDirection.Backward }));
        Assert.Equal(new[] { "d", "c" }, await Query(client, anchor, new QueryParameters { Direction = QueryDirection.Backward, Fetch = 2 }));
        Assert.Equal(new[] { "d" }, await Query(client, anchor, new QueryParameters { ContentType = "text/other" }));
    }

    [Fact]
    public async Task ASignedAttachmentKeepsItsSignatureAndABadOneIsRefused()
    {
        var client = User(out var username, PermissionLevel.Read, PermissionLevel.Attach);
        var credential = (ISecurityContext)client.Credential;
        var anchor = NewKey();
        var signer = new AttachmentSignatureFormatter(new X509AttachmentSigner(credential.EndCertificate));
        AttachParameters Signed(string text)
        {
            var p = Attachment(text);
            p.Signature = signer.ComputeSignature(new SignerReference { UserName = username, KeyIdentifier = credential.KeyIdentifier }, new AttachmentToBeSigned(anchor, p));
            return p;
        }

        var result = (await client.Attach(anchor, Signed("signed"))).Results.Single();
        var bad = Signed("tampered");
        bad.Content = Encoding.UTF8.GetBytes("other");
        bad.ContentKey = SHA256.Create().ComputeHash(bad.Content);

        Assert.Equal(credential.KeyIdentifier, result.Signatures.Single().KeyIdentifier);
        var stored = (await client.Query(new QueryRequest { AnchorKey = anchor })).Attachments.Single().Signatures.Single();
        Assert.Equal(username, stored.UserName);
        Assert.Contains("E4509-32", (await Assert.ThrowsAnyAsync<Exception>(() => client.Attach(anchor, bad))).ToString());
    }

    [Fact]
    public async Task RetainAppliesListsAndInquiresAPolicy()
    {
        var client = User(out var username, PermissionLevel.Read, PermissionLevel.Write);
        var stream = NewKey();
        var group = "g" + Guid.NewGuid().ToString("N").Substring(0, 6);

        var applied = await client.Retain(new RetentionRequest { Action = RetentionAction.StampPolicy, Parameters = new List<RetentionParameters> { Policy(group, RetentionAction.Activate) } }.WithAffected(stream));
        var policies = await client.Retain(new RetentionRequest { Action = RetentionAction.ListPolicies });
        var streams = await client.Retain(new RetentionRequest { Action = RetentionAction.StreamListing, Parameters = new List<RetentionParameters> { Policy(group) } });

        var entry = applied.Results.Single().Entries.Single();
        Assert.Equal((username, group, Cube.Interface.Bulk.RetentionDisposition.Active), (entry.PolicyOwner, entry.StorageGroup, entry.RetentionDisposition));
        Assert.Contains(policies.Policies, p => p.PolicyOwner == username && p.StorageGroup == group);
        Assert.Equal(stream, streams.Results.Single().StreamInfos.Single().StreamKey);
    }

    [Fact]
    public async Task PutWithAPolicyRetainsTheStream()
    {
        var client = User(out var username, PermissionLevel.Read, PermissionLevel.Write);

        var stream = await client.Put(new MemoryStream(Guid.NewGuid().ToByteArray()), new PutParameters { Retention = new List<RetentionParameters> { Policy("p") } });
        var inquiry = await client.Retain(new RetentionRequest { Action = RetentionAction.Inquiry, Parameters = new List<RetentionParameters> { Policy("p") } }.WithAffected(stream));

        Assert.Equal((username, "p", Cube.Interface.Bulk.RetentionDisposition.Active), inquiry.Results.Single().Entries.Select(e => (e.PolicyOwner, e.StorageGroup, e.RetentionDisposition)).Single());
    }

    [Fact]
    public async Task ARetentionEndsOnDeactivateAndStartsAgainOnActivate()
    {
        var client = User(out var username, PermissionLevel.Read, PermissionLevel.Write, PermissionLevel.Attach);
        var stream = NewKey();
        async Task<List<RetentionStatus>> Retain(RetentionAction action, RetentionAction change = RetentionAction.Undefined)
            => (await client.Retain(new RetentionRequest { Action = action, Parameters = new List<RetentionParameters> { Policy("g", change) } }.WithAffected(stream))).Results.Single().Entries;

        await Retain(RetentionAction.StampPolicy, RetentionAction.Activate);
        var active = await Retain(RetentionAction.Inquiry);
        var ended = await Retain(RetentionAction.StampPolicy, RetentionAction.Deactivate);
        var history = _host.Scalar("select RetentionDisposition from CUBE_RETENTION where ItemKey = @p0 and EndTime is not null", stream);
        var again = await Retain(RetentionAction.StampPolicy, RetentionAction.Activate);

        Assert.Equal(Cube.Interface.Bulk.RetentionDisposition.Active, active.Single().RetentionDisposition);
        Assert.Empty(ended);
        Assert.Equal(19012, history);
        Assert.Equal(Cube.Interface.Bulk.RetentionDisposition.Active, again.Single().RetentionDisposition);

        // an attachment attached twice with its retention keeps the one retention
        var anchor = NewKey();
        var p = Attachment("kept");
        p.Retention = new List<RetentionParameters> { Policy("g", RetentionAction.Activate) };
        await client.Attach(anchor, p);
        await client.Attach(anchor, p);
        Assert.Equal(1L, _host.Scalar("select count(*) from CUBE_RETENTION e join CUBE_ATTACHMENT t on t.AttachmentKey = e.ItemKey join CUBE_ANCHOR n on n.AnchorID = t.AnchorID where n.AnchorKey = @p0", anchor));
    }

    [Fact]
    public async Task SubscribeDeliversAnotherUsersAttachToTheListener()
    {
        var reader = User(out var readername, PermissionLevel.Read);
        var writer = User(out _, PermissionLevel.Read, PermissionLevel.Attach);
        var anchor = NewKey();
        var listener = await reader.CreateNotificationListener("i1");
        var received = new TaskCompletionSource<byte[]>();
        listener.AnchorAttachment += (s, e) => received.TrySetResult(e.AnchorKey);

        var subscribed = await reader.Subscribe(new SubscribeRequest { Add = new StreamKeySet().WithStreamKey(anchor) });
        // the listener registers once the server has read its control message
        for (var i = 0; i < 10 && !received.Task.IsCompleted; i++)
        {
            await writer.Attach(anchor, Attachment("news " + i));
            await Task.WhenAny(received.Task, Task.Delay(1000));
        }
        var removed = await reader.Subscribe(new SubscribeRequest { Remove = new StreamKeySet().WithStreamKey(anchor) });
        listener.Dispose();

        Assert.Equal(readername, subscribed.Results.Single().UserName);
        Assert.True(received.Task.IsCompleted);
        Assert.Equal(anchor, received.Task.Result);
        Assert.Empty(removed.Results);
    }

    [Fact]
    public async Task ManifestGrantsAndRevokesAPermissionTheCheckThenSees()
    {
        var admin = User(out _, PermissionLevel.Administrator);
        var user = User(out var username, PermissionLevel.Read);
        string Acl(string element) => $"<AccessControl><{element} name=\"{username}\" permissions=\"Attach\"/></AccessControl>";

        var granted = await admin.Manifest(Manifest(CUBEFunctionDriver.AccessControlContentType, Acl("grant")));
        await user.Attach(NewKey(), Attachment("granted"));
        var inquired = await admin.Manifest(Manifest(CUBEFunctionDriver.AccessControlContentType, $"<AccessControl><inquire name=\"{username}\"/></AccessControl>"));
        await admin.Manifest(Manifest(CUBEFunctionDriver.AccessControlContentType, Acl("revoke")));

        Assert.Contains("permission=\"Attach\"", Encoding.UTF8.GetString(granted.Content));
        Assert.Contains("permission=\"Read\"", Encoding.UTF8.GetString(inquired.Content));
        Assert.Contains("E4265-28", (await Assert.ThrowsAnyAsync<Exception>(() => user.Attach(NewKey(), Attachment("revoked")))).ToString());
    }

    [Fact]
    public async Task AVoucherIsSetUpByAnAdministratorAndRedeemedOnce()
    {
        var admin = User(out _, PermissionLevel.Administrator);
        var user = User(out _, PermissionLevel.Read);
        var code = Guid.NewGuid().ToString("N");
        async Task<string> Voucher(CubeHttpClient client, string xml) => Encoding.UTF8.GetString((await client.Manifest(Manifest(CUBEFunctionDriver.VoucherContentType, xml))).Content);

        var setup = await Voucher(admin, $"<VoucherSetup VoucherCode=\"{code}\" Quota=\"100\" Capacity=\"1000\"/>");
        var redeemed = await Voucher(user, $"<VoucherPush VoucherCode=\"{code}\"/>");
        var again = await Voucher(user, $"<VoucherPush VoucherCode=\"{code}\"/>");
        var refused = await Voucher(user, $"<VoucherSetup VoucherCode=\"x{code}\" Quota=\"100\"/>");

        Assert.Contains("QuotaLimit=\"100\"", setup);
        Assert.Contains("QuotaPurchased=\"100\" CapacityPurchased=\"1000\"", redeemed);
        Assert.Contains("E4959-05", again);
        Assert.Contains("E4265-28", refused);
    }

    [Fact]
    public void AGroupMemberRegisteredByManifestGetsTheGroupsPermissions()
    {
        var db = new DRATAVELDatabaseAccessor(PgSqlRepositoryHost.Connect(_host.Catalog), new AuthorizationTicket { UserName = "tester" });
        var (user, group) = ("u" + Guid.NewGuid().ToString("N"), "group:" + Guid.NewGuid().ToString("N"));
        _host.Execute("insert into CUBE_USER_PRIVILEGE (UserName, PermissionLevel, CreatedTime) values (@p0, 3, now())", group);

        var result = db.Manifest(new[] { new GroupMemberRecord { GroupURI = group, MemberName = user, RoleName = "member", Evidence = new byte[] { 1 } } }).Single();

        Assert.Equal((group, user, "member"), (result.GroupURI, result.MemberName, result.RoleName));
        Assert.Equal(new[] { PermissionLevel.Attach }, db.PermissionsRead(user).Permissions.ToArray());
    }

    [Fact]
    public async Task EachMethodRefusesACallerWithoutItsPermission()
    {
        var none = User(out _);
        var reader = User(out _, PermissionLevel.Read);
        var anchor = NewKey();
        async Task Refused(Func<Task> call) => Assert.Contains("E4265-28", (await Assert.ThrowsAnyAsync<Exception>(call)).ToString());

        await Refused(() => none.Query(new QueryRequest { AnchorKey = anchor }));
        await Refused(() => none.Subscribe(new SubscribeRequest { Add = new StreamKeySet().WithStreamKey(anchor) }));
        await Refused(() => reader.Attach(anchor, Attachment("x")));
        await Refused(() => reader.Retain(new RetentionRequest { Action = RetentionAction.StampPolicy }.WithAffected(anchor)));
        await Refused(() => reader.Manifest(Manifest(CUBEFunctionDriver.AccessControlContentType, "<AccessControl/>")));
        await Refused(() => reader.Pull(new PullParameters { Destination = "output:" }));
        await Refused(() => reader.Push(new PushRequest { Source = "input:", Records = new ReplicationWriteParameters { Records = new List<ReplicationRecord>() } }));
    }

    [Fact]
    public async Task PullFromOneRepositoryPushedIntoASecondCarriesEachRecordKind()
    {
        var client = User(out var username, PermissionLevel.Read, PermissionLevel.Write, PermissionLevel.Attach, PermissionLevel.Administrator);
        var credential = (ISecurityContext)client.Credential;
        var (anchor, stream) = (NewKey(), NewKey());
        await client.Attach(anchor, Attachment("replicated"));
        var p = Attachment("for its reader alone", index: "2");
        p.AccessControl = new AttachmentAccessControl { Entries = new List<AccessControlEntry> { new AccessControlEntry { UserName = username, Privilege = AccessPrivilege.Read } } };
        p.Retention = new List<RetentionParameters> { Policy("r", RetentionAction.Activate) };
        p.Signature = new AttachmentSignatureFormatter(new X509AttachmentSigner(credential.EndCertificate))
            .ComputeSignature(new SignerReference { UserName = username, KeyIdentifier = credential.KeyIdentifier }, new AttachmentToBeSigned(anchor, p));
        await client.Attach(anchor, p);
        await client.Retain(new RetentionRequest { Action = RetentionAction.StampPolicy, Parameters = new List<RetentionParameters> { Policy("r", RetentionAction.Activate) } }.WithAffected(stream));

        var pulled = (await client.Pull(new PullParameters { Destination = "output:" })).ReadResult.Records;
        using (var second = new PgSqlRepositoryHost())
        {
            var target = User(second, out _, PermissionLevel.Read, PermissionLevel.Administrator);
            var pushed = await target.Push(new PushRequest { Source = "input:", Records = new ReplicationWriteParameters { Records = pulled } });
            long Count(string sql) => (long)second.Scalar(sql, anchor);

            Assert.Equal(pulled.Count, pushed.RecordsWritten);
            Assert.Equal(new[] { "replicated" }, await Query(target, anchor, null));
            Assert.Equal(1L, Count("select count(*) from CUBE_ANCHOR where AnchorKey = @p0"));
            Assert.Equal(1L, Count("select count(*) from CUBE_ATTACHMENT_ACCESS a join CUBE_ATTACHMENT t using (AttachmentID) join CUBE_ANCHOR n using (AnchorID) where n.AnchorKey = @p0"));
            Assert.Equal(1L, Count("select count(*) from CUBE_SIGNATURE s join CUBE_ATTACHMENT t using (AttachmentID) join CUBE_ANCHOR n using (AnchorID) where n.AnchorKey = @p0 and s.CertificateID is not null"));
            // the second attachment's under r, the first's under the user's standard policy
            Assert.Equal(2L, Count("select count(*) from CUBE_RETENTION e join CUBE_ATTACHMENT t on t.AttachmentKey = e.ItemKey join CUBE_ANCHOR n using (AnchorID) where n.AnchorKey = @p0"));
            Assert.Equal(1L, (long)second.Scalar("select count(*) from CUBE_RETENTION e join CUBE_POLICY p using (PolicyID) where e.ItemKey = @p0 and p.PolicyOwner = @p1 and p.StorageGroup = 'r'", stream, username));
        }
    }
}
