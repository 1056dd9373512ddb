using System;
using System.Collections.Generic;

using DRATAVEL.Data;

using Security.Context;

namespace DRATAVEL.Security
{
    /// <summary>
    /// The repository database as one caller (ticket) sees it.
    /// </summary>
    public interface IDRATAVELDA
    {
        IAuthorizationTicket Ticket { get; }

        string UserName { get; }

        ConfigurationResponse ConfigurationControl(ConfigurationRequest request);

        void AuthRequest(byte[] verifier, string token, AuthRequestParameters arp);

        AuthTokenData AuthValidate(object verifier);

        AuthorizationTicket AuthCheck(string token);

        void AuthClientCertificate(string sessionidentifier, AuthRequestParameters arp);

        CertificateStatus CertificateRegister(CertificateParameters cp);

        CertificateData[] CertificateLookup(SignerReference signer);

        PermissionUserInfo PermissionsRead(string username);

        ContentStatus ContentReport(byte[] contentkey, ContentEventCode eventcode, long? filesize = null, string containeruri = null);

        ContentContainerCollection ContentContainers();

        ContentStatusCollection ContentListing(int afterkey, int maxcount);

        ContentStatus ContentInfo(int key, byte[] contentkey = null);

        ContentContainerStatus ContentContainerRegister(string uri);

        AttachResult Attach(byte[] anchorkey, AttachParameters p, SignatureStatus sigstat);

        QueryResponse Query(byte[] anchorkey, QueryParameters p);

        DeleteResponse Delete(DeleteRequest request);

        QuotaResponse Quota(QuotaRequest request);

        RetentionResponse Retain(RetentionRequest request);

        StatusResponse Status(StatusRequest request);

        SubscribeResponse Subscribe(SubscribeRequest request);

        GroupMemberResult[] Manifest(GroupMemberRecord[] records);

        AccessControlResult[] Manifest(AccessControlRecord[] aclist);

        RetentionResult RetentionControl(byte[] itemkey, RetentionAction action, string policyname, RetentionKind itemkind = RetentionKind.Anchor);

        void RetentionCollect(int policyid);

        ConsensusReplicationStatus ReplicationStatus(byte[] itemkey = null, string itemkind = null);

        JobStatusCollection JobFetch(DateTime after, int maxcount = 1);

        void JobReport(JobResult jobresult);

        void JobSchedule(JobParameters parameters);

        BackupStatus BackupSetup(BackupParameters parameters);

        IEnumerable<BackupStatus> BackupListing();

        BackupStatus BackupInquiry(int? backupid = null, string backuplabel = null);

        void BackupReport(int backupid, BackupDisposition disposition, Exception error = null);
    }
}
