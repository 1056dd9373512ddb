/*
 * Connects security commands to an execution target: it lists the command types it serves,
 * registers security content types, and answers each command through a private Execute method that
 * takes the execution context and the command node. Most of these methods build an operation
 * object, copy fields from the node onto it, and return what the operation's Execute produces. Two
 * objects are shared across commands: a security handle mapper and a service permission manager.
 * Both are built lazily on first use, either taken from a parent target or created locally.
 * Initialize must run before any method that reads Mapper or SPM.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Security;
using QUASADEX.Commands.Security.Results;
using QUASADEX.Commands.Trust;
using QUASADEX.ContentTypes.Applications;
using QUASADEX.ContentTypes.Security;
using QUASADEX.Converter;
using QUASADEX.Configuration.CommandTypeSets;
using QUASADEX.Exceptions;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Converter;
using QUASADEX.Interfaces.Factory;
using QUASADEX.Interfaces.Security;
using QUASADEX.Security;
using QUASADEX.Security.Operations;
using Common;
using QUASADEX.Security.Remoting;
using QUASADEX.Serialization;
using QUASADEX.StereoTypes;
using QUASADEX.StereoTypes.Trust;
using QUASADEX.Trust;
using QUASADEX.Trust.Evidences;
using QUASADEX.Security.Abstract;
using QUASADEX.Security.Permissions;
using QUASADEX.Operations;
using Debug = Common.Log;

namespace QUASADEX.Security
{
    /// <summary>
    /// Stateless apart from the two lazy fields, so one instance can serve many commands on the
    /// same target once Initialize has run.
    /// </summary>
    public class SecurityController : ISecurityController, IExecutionControllerCommands, IExecutionControllerRegistration, IExecutionController
    {
        /// <summary>
        /// Stays null until Initialize assigns it, so reading Mapper earlier throws a
        /// NullReferenceException instead of creating a mapper.
        /// </summary>
        private Lazy<ISecurityHandleMapper> _handlemapper;
        /// <summary>
        /// Set up in Initialize like the mapper field; SPM depends on it, and so do every
        /// service-permission command handler.
        /// </summary>
        private Lazy<IServicePermissionManager> _spm;

        /// <summary>
        /// Looked up from ObjectFactory on every access rather than cached, so each use gets
        /// whatever service is registered at that moment.
        /// </summary>
        protected IEncryptionConverter EncryptionConverter => ObjectFactory.GetService<IEncryptionConverter>();
        
        protected ISecurityConverter SecurityConverter => Converter.CommonConverters.SecurityConverter;

        protected IAccessControlConverter AccessControlConverter => Converter.CommonConverters.AccessControlConverter;

        protected IStreamConverter StreamConverter => Converter.CommonConverters.StreamConverter;

        #region IExecutionControllerCommands Interface

        /// <summary>
        /// Creates a new SecurityCommandTypeSet on every call and returns its types, so the list is
        /// whatever that set defines.
        /// </summary>
        public IEnumerable<Type> GetCommands()
        {
            ITypeSet cts = new SecurityCommandTypeSet();
            return cts.GetTypes();
        }
        #endregion

        #region IExecutionController Interface

        /// <summary>
        /// Registers three content types. The certificate type is paired with a separate decoder,
        /// while the freshness and publication types are each registered as their own handler type.
        /// </summary>
        public void RegisterClasses(IExecutionTarget et)
        {
            et.RegisterContentType(typeof(ECICertificateContentType), typeof(ECICertificateDecoder));
            et.RegisterContentType(typeof(KeyFreshnessContentType),  typeof(KeyFreshnessContentType));

            et.RegisterContentType(typeof(EncodedPublicationContentType), typeof(EncodedPublicationContentType));
        }

        /// <summary>
        /// Only sets up the lazy factories, which capture et, so nothing touches a parent target
        /// until Mapper or SPM is first read. Returns null, so callers get no initialization state
        /// from it.
        /// </summary>
        public object Initialize(IExecutionTarget et)
        {
            _handlemapper = new Lazy<ISecurityHandleMapper>(() => GetHandleMapper(et));
            _spm = new Lazy<IServicePermissionManager>(() => CreateServicePermissionManager(et));

            return null;
        }

        /// <summary>
        /// A nested target asks its parent for the manager with ServicePermissionManagerGetCommand,
        /// and this class answers that command by returning its own SPM. Repeating this up the
        /// chain means only a target with no parent creates a new ServicePermissionManager, and the
        /// children reuse that instance.
        /// </summary>
        private IServicePermissionManager CreateServicePermissionManager(IExecutionTarget et)
        {
            if (et.TryGetParentTarget(out var parent))
            {
                return parent.ExecuteExtract<IServicePermissionManager>(new ServicePermissionManagerGetCommand());
            }
            return new ServicePermissionManager();
        }

        /// <summary>
        /// Lazy&lt;T&gt; built with a factory alone uses the thread-safe execution-and-publication
        /// mode, so concurrent first reads still run GetHandleMapper only once.
        /// </summary>
        private ISecurityHandleMapper Mapper => _handlemapper.Value;
        private IServicePermissionManager SPM => _spm.Value;

        #endregion

        #region Utilities

        /// <summary>
        /// Adds a fixed "[Security] " prefix to the format string, then passes the arguments
        /// unchanged to the debug log.
        /// </summary>
        private void Trace(string format, params object[] args)
        {
            Debug.Debug("[Security] " + format, args);
        }

        /// <summary>
        /// Execute the SecurityStatus statement.
        /// </summary>
        /// <param name="ec"></param>
        /// <param name="node">the statement node</param>
        /// <returns></returns>
        protected virtual object[] ExecuteSecurityStatus(IExecutionContext ec, SecurityStatusCommand node)
        {
            // Reading Mapper here triggers mapper creation on the first status command, which may
            // mean querying the parent target.
            SecurityStatusOperation selector = new SecurityStatusOperation(ec);
            selector.WithMapper(Mapper);
            selector.WithNode(node);

            return selector.Execute();
        }

        private EncryptionResult ExecuteEncryptionCreate(IExecutionContext ec, EncryptionCreateCommand node)
        {
            EncryptionCreateOperation worker = new EncryptionCreateOperation(ec);
            worker.WithActor(node.Sender);
            worker.WithRecipients(node.Recipients);
            worker.WithContent(node.Content);
            return worker.Execute();
        }

        private object ExecuteEncryptionDecrypt(IExecutionContext ec, EncryptionDecryptCommand node)
        {
            EncryptionDecryptOperation worker = new EncryptionDecryptOperation(ec);
            worker.WithActor(node.Recipient);
            worker.WithEncryptedContent(node.EncryptedContent);
            return worker.Execute();
        }

        /// <summary>
        /// Resolves the recipient first and fails with IdentityRequiredException when none is
        /// found. It then tries the cryptograms in order and stops at the first one whose Load
        /// succeeds. For example, if the second of three matches, the third is never tried. An
        /// empty list, or one with no matching cryptogram, leaves the context unloaded and raises
        /// error 184.
        /// </summary>
        private IEncryptionKeyContext ExecuteEncryptionOpen(IExecutionContext ec, EncryptionOpenCommand node)
        {
            IPrincipalHandle recipient = ec.GetPrincipal(node.Recipient, true);
            if (recipient == null)
            {
                throw new IdentityRequiredException("A digital-identity is required for [" + node + "].");
            }
            // The stored cryptogram value is converted into an EncryptionResult so that its
            // individual cryptograms can be tried one at a time.
            EncryptionResult rec = EncryptionConverter.ConvertToEncryptionResult(ec, node.Cryptogram);
            IEncryptionKeyContext th = new EncryptionKeyContext(recipient);
            foreach (EncryptionCryptogram cm in rec.Cryptograms)
            {
                if (th.Load(cm))
                {
                    break;
                }
            }
            if (!th.IsLoaded)
            {
                throw new ControllerArgumentException(this, "encryption key was not loaded.", 184);
            }
            return th;
        }

        private CertificateStatusResult ExecuteCertificateStatus(IExecutionContext ec, CertificateStatusCommand node)
        {
            CertificateStatusOperation worker = new CertificateStatusOperation(ec);
            worker.WithSubject(node.Subject);
            worker.WithActions(node.Actions);

            return worker.Execute();
        }

        /// <summary>
        /// Only building and running the request happens inside the OwnerAccess privilege section,
        /// which ends when the using block disposes it. The status wrapping after it runs with the
        /// caller's normal access.
        /// </summary>
        private object ExecuteCertificateRequest(IExecutionContext ec, CertificateRequestCommand node)
        {
            CertificateClientRequestHandle req;

            using (new ExecutionContextPrivilegeSection(ec, new OwnerAccess()))
            {
                CertificateRequestOperation worker = new CertificateRequestOperation(ec);
                worker.WithSubscriberName(node.SubscriberName);
                worker.WithHostIdentity(node.HostIdentity);
                worker.WithAuthority(node.Authority);
                worker.WithKeyStore(node.KeyStore, node.StoreKind);
                worker.WithRequestedClass(node.RequestedClass);

                req = worker.Execute();
            }

            // With WithStatus set, the caller gets a result object holding both the handle's
            // current state and the handle. Otherwise it gets the bare request handle.
            if (node.WithStatus)
            {
                CertificateRequestResult re;
                re = new CertificateRequestResult();
                // The state is read once here, after the section has closed, so it is a snapshot
                // from this moment.
                re.State = req.GetObjectState();
                re.RequestHandle = req;

                return re;
            }
            else
            {
                return req;
            }
        }

        private ICertificateRequestHandle ExecuteCertificateActivate(IExecutionContext ec, CertificateActivateCommand node)
        {
            CertificateActivateOperation worker = new CertificateActivateOperation(ec);
            worker.WithNode(node);
            return worker.Execute();
        }

        protected virtual object ExecuteSignatureSign(IExecutionContext ec, SignatureSignCommand node)
        {
            SignatureSignOperation worker = new SignatureSignOperation(ec);
            worker.WithNode(node);
            return worker.Execute();
        }

        private object ExecuteAuthorityFreshnessSign(IExecutionContext ec, AuthorityFreshnessSignCommand node)
        {
            AuthorityFreshnessSignOperation worker = new AuthorityFreshnessSignOperation(ec);
            worker.WithNode(node);
            return worker.Execute();
        }

        /// <summary>
        /// Unlike most handlers here, this one passes the signer, subject and status separately
        /// instead of handing over the whole node.
        /// </summary>
        private object ExecuteAuthorityFreshnessRevoke(IExecutionContext ec, AuthorityFreshnessRevokeCommand node)
        {
            AuthorityFreshnessRevokeOperation worker = new AuthorityFreshnessRevokeOperation(ec);
            worker.WithSigner(node.Signer);
            worker.WithSubject(node.Subject);
            worker.WithStatus(node.Status);

            return worker.Execute();
        }

        /// <summary>
        /// Installs trust entries from a source that must not be null (error 296). A trust
        /// collection is installed as a single IdentityTrustSetCommand, with its summary as the
        /// argument and the collection itself as the evidence. Any other source is treated as a
        /// serialized publication whose signers must be accepted before any entry is installed.
        /// </summary>
        private void ExecuteTrustListLoad(IExecutionContext ec, TrustListLoadCommand node)
        {
            object ar = node.Source;
            if (ar == null)
            {
                throw new ControllerArgumentException(this, "source argument is missing.", 296);
            }
            // The whole install runs inside a DisposalContext constructed with true, covering both
            // the collection path and the publication path.
            using (new DisposalContext(true))
            {
                if (ar is ITrustCollection)
                {
                    ITrustCollection co = (ITrustCollection)ar;
                    IdentityTrustSetCommand cm = new IdentityTrustSetCommand();
                    cm.Argument = co.Summary;
                    cm.Evidence = co;
                    ec.Target.Execute(cm);
                    Debug.CreateDebug().WithEventCode(this, nameof(ExecuteTrustListLoad)).WithHeader("trust list {0} installed from collection.", co.URI).Submit();
                }
                else
                {
                    object pr;
                    IReadOnlyPublicationRecord re;
                    TrustStatement se;
                    // The stream is converted without the flag and closed as soon as
                    // deserialization ends. Loading and trust checking then work on the
                    // deserialized object, not on the stream.
                    using (Stream st = StreamConverter.ConvertToStream(ec, node.Source, false))
                    {
                        pr = ec.Target.CreateSerializer().DeserializeFromStream(st);
                    }
                    re = ec.Target.LoadPublication(pr, null);
                    // Trust is qualified with a TrustListSigner role. Any result other than
                    // AcceptStatement aborts with the signer names in the message, so a rejected
                    // list installs none of its entries.
                    se = ec.QualifyTrust(null, re, new TrustListSigner());
                    if (!(se is AcceptStatement))
                    {
                        throw new TrustException("E2077-28: trust list signer(s) not trusted (" + re.GetSignerNames().ToSeparatorList() + ").");
                    }
                    // Only KeyTrustElement items are installed, and other item types in the
                    // publication are ignored. Each element gets its own command with the same
                    // static evidence tag.
                    foreach (KeyTrustElement ke in re.Items.OfType<KeyTrustElement>())
                    {
                        IdentityTrustSetCommand cm = new IdentityTrustSetCommand();
                        cm.Argument = ke;
                        cm.Evidence = new StaticEvidence("quasadex:trustlist");
                        ec.Target.Execute(cm);
                    }
                    Debug.CreateDebug().WithEventCode(this, nameof(ExecuteTrustListLoad)).WithHeader("trust list {0} installed.", re.GetTitleText().Quote()).Submit();
                }
            }
        }

        /// <summary>
        /// Passes the identity, the collection, the flag for disabling activation messages and an
        /// optional fixed activation code to the operation, which creates the manager.
        /// </summary>
        private IPasswordManager ExecutePasswordManagerCreate(IExecutionContext ec, PasswordManagerCreateCommand node)
        {
            var po = new PasswordManagerCreateOperation(ec);
            po.WithPrincipal(node.Identity);
            po.WithCollection(node.Collection);
            po.WithDisableActivation(node.DisableActivationMessageSending);
            po.WithStaticActivationCode(node.ActivationCode);
            return po.Execute();
        }

        /// <summary>
        /// Executes the password-manager-import command. Invoked by the controller when executing commands.
        /// </summary>
        /// <param name="ec">the context in which the execution-node is executed</param>
        /// <param name="node">the executed command</param>
        /// <returns></returns>
        private object ExecutePasswordManagerImport(IExecutionContext ec, PasswordManagerImportCommand node)
        {
            var po = new PasswordManagerImportOperation(ec);
            po.WithNode(node);
            return po.Execute();
        }

        private IRemotePrincipalManager ExecuteRemotePrincipalManagerCreate(IExecutionContext ec, RemotePrincipalManagerCreateCommand node)
        {
            var remprin = new RemotePrincipalManagerCreateOperation(ec);
            remprin.WithCollection(node.Collection);
            remprin.WithActor(node.HostIdentity);
            return remprin.Execute();
        }

        private object ExecuteRemotePrincipalConnect(IExecutionContext ec, RemotePrincipalConnectCommand node)
        {
            RemotePrincipalConnectOperation wo = new RemotePrincipalConnectOperation(ec);
            wo.WithNode(node);
            return wo.Execute();
        }

        private RemotePrincipalStatus ExecuteRemotePrincipalOpen(IExecutionContext ec, RemotePrincipalOpenCommand node)
        {
            RemotePrincipalOpenOperation wo = new RemotePrincipalOpenOperation(ec);
            wo.WithNode(node);
            return wo.Execute();
        }

        private RemotePrincipalResponseResult ExecuteRemotePrincipalRequest(IExecutionContext ec, RemotePrincipalRequestCommand node)
        {
            RemotePrincipalRequestOperation wo = new RemotePrincipalRequestOperation(ec);
            wo.WithNode(node);
            return wo.Execute();
        }

        /// <summary>
        /// Unlike the operation-based handlers, this one builds the broker directly. It converts
        /// the identity (with false as the flag) and the key store collection, then gives the
        /// handler service a new RemotePrincipalManager. Each call therefore creates a new broker
        /// on whatever handler instance ObjectFactory returns.
        /// </summary>
        private object ExecuteRemotePrincipalHandleFactory(IExecutionContext ec, RemotePrincipalHandlerFactory node)
        {
            IPrincipalHandle ph = SecurityConverter.ConvertToPrincipalHandle(ec, node.Identity, false, null);
            IKeyStoreContainerHandle kh = SecurityConverter.ConvertToKeyStoreContainerHandle(ec, node.Collection, null, null);
            
            IRemotePrincipalHandler rh = ObjectFactory.GetService<IRemotePrincipalHandler>();
            rh.PrincipalBroker = new RemotePrincipalManager(kh, ph);
            return rh;
        }

        /// <summary>
        /// The specifier is converted to an access control form and then to its resident form. A
        /// new list bound to the context's target then receives it through SetAccessControl with
        /// true as the first argument.
        /// </summary>
        private IAccessControlList ExecuteAccessControlDefine(IExecutionContext ec, AccessControlDefineCommand node)
        {
            AccessControlSpecifier sp = AccessControlConverter.ConvertToAccessControl(ec, node.Specifier, false);
            sp = SecurityConverter.ConvertToResidentACL(ec, sp);

            IAccessControlList co = new AccessControlList(ec.Target);
            co.SetAccessControl(true, sp);

            return co;
        }

        /// <summary>
        /// Copies the effect, the affected argument and the item list from the node, and returns
        /// the collection of grant results the operation produces.
        /// </summary>
        private GrantResultCollection ExecuteGrant(IExecutionContext ec, GrantCommand node)
        {
            GrantOperation worker = new GrantOperation(ec);
            worker.WithEffect(node.Effect);
            worker.WithAffected(node.Argument);
            worker.WithArguments(node.Items);

            return worker.Execute();
        }
        
        /// <summary>
        /// Hands the shared SPM to the operation, so any configuration it applies is seen by later
        /// set and check commands and by child targets that borrowed the same manager.
        /// </summary>
        private object ExecuteServicePermissionConfigure(IExecutionContext ec, ServicePermissionConfigureCommand node)
        {
            ServicePermissionConfigureOperation worker = new ServicePermissionConfigureOperation(ec);
            worker.WithServicePermissionManager(SPM);
            worker.WithNode(node);

            return worker.Execute();
        }

        /// <summary>
        /// Returns the lazy manager instance itself, creating it if needed. Child targets call this
        /// through CreateServicePermissionManager to share one manager.
        /// </summary>
        private object ExecuteServicePermissionManagerGet(IExecutionContext ec, ServicePermissionManagerGetCommand node)
        {
            return SPM;
        }

        private object ExecuteServicePermissionSet(IExecutionContext ec, ServicePermissionSetCommand node)
        {
            ServicePermissionSetOperation worker = new ServicePermissionSetOperation(ec);
            worker.WithManager(SPM);
            worker.WithNode(node);
            return worker.Execute();
        }
        
        /// <summary>
        /// Checks run against the same SPM that configure and set commands change, so a check
        /// reflects earlier changes made on this target or its parent.
        /// </summary>
        private ServicePermissionResult ExecuteServicePermissionCheck(IExecutionContext ec, ServicePermissionCheckCommand node)
        {
            var worker = new ServicePermissionCheckOperation(ec);
            worker.WithManager(SPM);
            worker.WithNode(node);

            return worker.Execute();
        }

        /// <summary>
        /// A target with a parent gets the mapper back by executing a SecurityStatusCommand typed
        /// for ISecurityHandleMapper on the parent. Only a target with no parent creates its own
        /// SecurityHandleMapper, so nested targets share the mapper of the root.
        /// </summary>
        private ISecurityHandleMapper GetHandleMapper(IExecutionTarget target)
        {
            ISecurityHandleMapper result;

            if (target.TryGetParentTarget(out var parentEnvironment))
            {
                parentEnvironment.ExecuteExtract<ISecurityHandleMapper>(out result, new SecurityStatusCommand(typeof(ISecurityHandleMapper)));
            }
            else
            {
                result = new SecurityHandleMapper(target);
            }
            
            return result;
        }

        #endregion
    }

    /// <summary>
    /// Base for security handles, adding a fixed kind on top of SecurityHandle0Z. GetKind returns a
    /// new SecurityHandleStereoType instance on every call, so kinds should be compared by value
    /// and not by reference.
    /// </summary>
    abstract class SecurityHandle : QUASADEX.Security.Implementation.SecurityHandle.SecurityHandle0Z
    {
        protected SecurityHandle(IExecutionTarget et) : base(et)
        {
        }

        public override StereoType GetKind()
        {
            return new SecurityHandleStereoType();
        }
        protected void ReportLesserProblem(Exception ex)
        {
        }
    }
}
