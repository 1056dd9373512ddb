/*
 * Reconciles one member, identified by user name, between the sharing group's participant list and
 * the headers published in the repository. An entry starts from either a published header or a
 * participant, and Merge folds in the other side; the resulting pairing decides whether its
 * certificate must be published, concealed or left alone. Derived values sit in Lazy fields, and
 * the Invalidate methods replace the resettable ones when headers or membership change. GetStatus
 * reads the published key and certificate files through the mapper's manifest cache and returns
 * them as a GroupMemberStatus.
 */
using DORLERIA.Manifest;
using DORLERIA.Publications;
using DORLERIA.Publications.Data;
using DORLERIA.Repositories;
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common;
using DORLERIA.Validation;
using DORLERIA.Security.Data;
using Security.Context;
using Security.P4536.Data;
using Security.P4536;

namespace DORLERIA.Security.Groups
{
    public class GroupCertificateEntry
    {
        #region Constructors
        /// <summary>
        /// The lazies created here read UserName and Role only on first access, which comes after
        /// the public constructor has set them.
        /// </summary>
        private GroupCertificateEntry(GroupSecurityMapper mapper)
        {
            Mapper = mapper ?? throw new ArgumentNullException("mapper");

            _headers = new Dictionary<DateTime, PublicationManifestHeader>();
            _certfactory = new Lazy<GroupCertificateFactory>(ValidateCertificateFactory);
            _isbuiltingroup = new Lazy<bool>(ValidateIsBuiltInGroup);

            // Each Invalidate call swaps in a fresh Lazy so the next read recomputes; calling all
            // three gives every resettable value a source from the start.
            InvalidateAction();
            InvalidateHeader();
            InvalidateSecurity();
        }

        public GroupCertificateEntry(GroupSecurityMapper mapper, PublicationManifestHeader header) : this(mapper)
        {
            AddHeader(header);

            // The user name is the header's content index and must pass the user-name check,
            // otherwise the entry is refused. As only this header has been added, Header returns
            // it and the reassignment below yields the same values.
            if (!UserNameValidator.IsValidUserName(UserName = header.ContentIndex))
                throw new ArgumentException("E4535-11: GSM found invalid attachment index.");

            UserName        =           Header.ContentIndex;
            PublicationTime =           Header.PublicationTime;
        }

        public GroupCertificateEntry(GroupSecurityMapper mapper, SharingParticipant sp) : this(mapper)
        {
            // An entry built from a participant has no header, so InRepository is false and
            // PublicationTime keeps its default; headers can only arrive later through Merge.
            Participant = sp ?? throw new ArgumentNullException("sp");

            UserName = sp.UserName;
            Role = sp.Role;
        }
        #endregion

        private bool                    ShowWarnings    =>  false;

        /// <summary>
        /// Under Conditional, calls to Trace and Warning, including evaluation of their arguments,
        /// are dropped from builds without the DEBUG symbol.
        /// </summary>
        [Conditional("DEBUG")]
        private void                    Trace(bool condition, LogSeverity severity, string message, params object[] data)
        {
            if (condition)
                Log.Create(severity).WithHeader("[{0,-30}] {1}", this, message).WithData(data).Submit();
        }
        /// <summary>
        /// ShowWarnings is always false, so even DEBUG builds log no warnings.
        /// </summary>
        [Conditional("DEBUG")]
        private void                    Warning(string message, params object[] data) =>
            Trace(ShowWarnings, LogSeverity.Warning, message, data);

        private void                    InvalidateAction() =>
            _action = new Lazy<GroupCertificateAction>(ValidateAction);
        private void                    InvalidateHeader() =>
            _lastheader = new Lazy<PublicationManifestHeader>(ValidateHeader);

        private void                    InvalidateSecurity() =>
            _security = new Lazy<Task<ISecurityContext>>(ValidateSecurity);

        /// <summary>
        /// The throw happens inside the async method, so a built-in group gets a faulted task that
        /// rethrows only when awaited; because _security caches the task, GetSecurity runs at most
        /// once until the next invalidation.
        /// </summary>
        private async Task<ISecurityContext> ValidateSecurity() =>
            IsBuiltInGroup ? throw new NotSupportedException("E4963-05: built-in group context unavailable.") :
                             await Mapper.GetSecurity(UserName);

        /// <summary>
        /// An empty dictionary yields a default pair whose Value is null, making InRepository
        /// false. The pick follows the dictionary's enumeration order, not a sort by publication
        /// time.
        /// </summary>
        private PublicationManifestHeader ValidateHeader() => _headers.LastOrDefault().Value;

        /// <summary>
        /// Compares membership with publication: a participant with no published header gives
        /// Publish, a published header with no participant gives Conceal, and both or neither give
        /// Unchanged.
        /// </summary>
        private GroupCertificateAction  ValidateAction()
        {
            GroupCertificateAction action;

            if (InGroup && !InRepository)
                action = GroupCertificateAction.Publish;

            else if (!InGroup && InRepository)
                action = GroupCertificateAction.Conceal;

            else
                action = GroupCertificateAction.Unchanged;

            return action;
        }

        private bool                    ValidateIsBuiltInGroup() => UserNameValidator.IsBuiltInGroupName(UserName);

        /// <summary>
        /// Built once on first access through _certfactory and never rebuilt, so a Role taken over
        /// by Merge after that point does not reach the factory.
        /// </summary>
        private GroupCertificateFactory ValidateCertificateFactory()
        {
            GroupCertificateFactory cf = new GroupCertificateFactory(Mapper.CollectionURI, Mapper.Resolver);

                cf.WithMember(UserName, Role);
                cf.WithSigner(Mapper.Actor);

            return cf;
        }

        /// <summary>
        /// Folds another entry for the same name into this one: its header is added unless one with
        /// the same publication time is already held, and its participant and role replace these
        /// only when it is in the group. Only the action needs resetting here, since AddHeader
        /// already resets the header cache.
        /// </summary>
        public void                     Merge(GroupCertificateEntry certificate)
        {
            AddHeader(certificate.Header);

            if (certificate.InGroup)
            {
                Participant =           certificate.Participant;
                Role =                  certificate.Role;
            }
            InvalidateAction();
        }
        public async Task<IGroupMemberStatus>
                                        GetStatus()
        {
            byte[]                      cryptogram = null;
            ICollectionProtectionKey    cpk = null; 
            ISecurityContext            security = null;
            GroupCertificateData        gmc = null;
            byte[]                      cencoded = null;
            GroupMemberDisposition      disposition = 0;

            PublicationManifestHeader   header = Header;

            // Without a header nothing is published, so the status keeps disposition 0 and carries
            // no key, certificate or security context.
            if (header != null)
            {
                // Built-in groups get no security context; awaiting it would raise the
                // NotSupportedException from ValidateSecurity.
                security =              IsBuiltInGroup ? null : await Security;
            IManifestEntry              mentry = await Mapper.ManifestCache.GetSearchEntry(header.ContentKey);

                if (mentry != null)
                {
                    try
                    {
                        // With a security context the key is read in encrypted form and decoded
                        // with that context's certificate; if cryptogram.bin is absent, or there
                        // is no context, the unencrypted cpk.bin is tried instead.
                        if (security != null)   cryptogram = await mentry.ReadFileContent("cryptogram.bin");

                        if (cryptogram != null) cpk = Collections.CPK_4536.Decode(cryptogram, security.GetX509Certificate2());
                        else
                        { 
                        byte[]              cpkpublic = await mentry.ReadFileContent("cpk.bin");

                            if (cpkpublic != null)  cpk =   Collections.CollectionProtectionKey.Load(cpkpublic);
                        }
                    }
                    catch (Exception exception)
                    {
                        // Any failure while reading or decoding the key is swallowed and cpk stays
                        // null; the warning itself never appears while ShowWarnings is false.
                        Warning("W5146-09: entry " + mentry.Path.ToRootedPath().Quote() + " CPK extraction failed:", exception); 
                    }
                // Read outside the try block, so a failure here propagates to the caller.
                byte[]                  certdata = await mentry.ReadFileContent("certificate.bin");

                    if (certdata != null)
                    {
                        cencoded =          certdata;
                        gmc =               new GroupCertificateSerializer(Mapper.ResolveSigner).DecodeGMC(certdata);
                     }
                    // Present needs both a key and a decoded certificate; with only one, the
                    // status still carries it but IsAvailable is false.
                    if (cpk != null && gmc != null)  disposition = GroupMemberDisposition.Present;
                }
            }
            return new GroupMemberStatus(disposition, security, cencoded, cpk, gmc);
        }

        /// <summary>
        /// Publication time is the key, so a later header with the same time is ignored and the
        /// first kept; the header cache is reset only when something was actually added.
        /// </summary>
        private void                    AddHeader(PublicationManifestHeader header)
        {
            if (header != null)
            {
            DateTime                    pt = header.PublicationTime;

                if (!_headers.ContainsKey(pt))
                {
                    _headers.Add(pt,        header);
                    InvalidateHeader();
                }
            }
        }

        #region Fields
        private Lazy<GroupCertificateAction>                _action;
        private Dictionary<DateTime, PublicationManifestHeader>
                                                            _headers;
        private readonly Lazy<GroupCertificateFactory>      _certfactory;
        private Lazy<PublicationManifestHeader>             _lastheader;
        private Lazy<Task<ISecurityContext>>                _security;
        private Lazy<bool>                                  _isbuiltingroup;
        #endregion

        #region Properties
        internal GroupCertificateAction Action          => _action.Value;
        internal GroupCertificateFactory
                                        CertificateFactory
                                                        => _certfactory.Value;
        internal byte[]                 EncodedCertificate
                                                        => CertificateFactory.EncodedCertificate;
        
        public bool                     InRepository    =>  Header != null;

        public bool                     InGroup         => Participant != null;
        public bool                     IsBuiltInGroup  => _isbuiltingroup.Value;
        /// <summary>
        /// Returns the same value as IsBuiltInGroup.
        /// </summary>
        public bool                     IsGroup         => IsBuiltInGroup;

        public PublicationManifestHeader
                                        Header          => _lastheader.Value;

        public IEnumerable<PublicationManifestHeader>
                                        AllHeaders      => _headers.Values;

        public GroupSecurityMapper      Mapper          { get; }
        public SharingParticipant       Participant     { get; private set; }
        public DateTime                 PublicationTime { get; }
        public Task<ISecurityContext>   Security        => _security.Value;
        public SharingRole              Role            { get; private set; }
        public string                   UserName        { get; }
        #endregion
    }


    /// <summary>
    /// Immutable result of GetStatus; IsAvailable holds only for the Present disposition.
    /// </summary>
    class GroupMemberStatus : IGroupMemberStatus
    {
        public bool                     IsAvailable     => Disposition == GroupMemberDisposition.Present;

        public ICollectionProtectionKey CPK             { get; }

        public CollectionProtectionKeySet
                                        ProtectionKeys  { get; }

        public GroupCertificateData     Data            { get; }
        public GroupMemberDisposition   Disposition     { get; }
        public string                   GroupURI        { get; }
        public byte[]                   EncodedGMC      { get; }
        public string                   UserName        { get; }


        public                          GroupMemberStatus(  GroupMemberDisposition  disposition, 
                                                            ISecurityContext        security = null,
                                                            byte[]                  encodedcertficiate = null,
                                                            ICollectionProtectionKey
                                                                                    cpk = null,
                                                            GroupCertificateData    gcert = null)
        {
            this.Data =     gcert;
            GroupURI =      gcert?.GroupURI;

            Disposition =   disposition;
            EncodedGMC =    encodedcertficiate;
            // Taken from the security context, so it is null for built-in groups and for entries
            // without a header.
            UserName =      security?.UserName;
            CPK =           cpk;

            ProtectionKeys = new CollectionProtectionKeySet();
            // OfType drops a null CPK, so the set holds either no key or exactly this one.
            ProtectionKeys.CPKs = (from c in new ICollectionProtectionKey[] {CPK}.OfType<ICollectionProtectionKey>() select c).ToList();
        }
    }
}
