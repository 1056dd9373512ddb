/*
 * Handles identity, trust, domain and group commands for one execution target, each handler taking
 * an execution context and a command node. Most handlers copy the node's settings into an
 * operation object through chained With calls and run it; the rest call the identity manager or
 * domain manager directly. Initialize must run before any handler that touches a manager, because
 * it creates the two lazy fields those handlers share. The domain manager comes from the parent
 * target when there is one, so related targets share domain state, while the identity manager is
 * built per target. Converters are looked up from the object factory on each use.
 */
using Common;
using QUASADEX.Commands;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Platform;
using QUASADEX.Commands.Security;
using QUASADEX.Commands.Trust;
using QUASADEX.Configuration.CommandTypeSets;
using QUASADEX.Converter.Rules;
using QUASADEX.Exceptions;
using QUASADEX.Extensions;
using QUASADEX.Identity.Domain;
using QUASADEX.Identity.Information;
using QUASADEX.Identity.Manager;
using QUASADEX.Identity.Operations;
using QUASADEX.Identity.Strategies;
using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Converter;
using QUASADEX.Interfaces.Factory;
using QUASADEX.Operations.Certificates;
using QUASADEX.Security.Credentials;
using QUASADEX.StereoTypes;
using QUASADEX.Trust;
using Security;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace QUASADEX.Identity
{
    /// <summary>
    /// The resolution strategies are included as types of this controller.
    /// </summary>
    [ IncludeType(typeof(DefaultDomainResolutionStrategy))]
    [ IncludeType(typeof(SuperiorDomainResolutionStrategy))]
    public class IdentityController : IIdentityController
    {
        /// <summary>
        /// Null until Initialize runs; its factory builds the identity manager for the target given
        /// to Initialize, at most once per Lazy instance, on the first read of IdentityManager.
        /// </summary>
        private Lazy<IdentityManager> _identitymanager;
        /// <summary>
        /// Built on the first read of DomainManager through AcquireDomainManager, so a child target
        /// only asks its parent when a domain handler first needs the manager.
        /// </summary>
        private Lazy<IDomainManager> _domainmanager;

        /// <summary>
        /// Converters are fetched from the object factory on each access rather than held in a
        /// field.
        /// </summary>
        protected IDomainConverter DomainConverter { get { return ObjectFactory.GetService<IDomainConverter>(); } }
        protected IIdentityConverter IdentityConverter { get { return ObjectFactory.GetService<IIdentityConverter>(); } }
        /// <summary>
        /// Used by the trust get and qualify handlers to turn a command argument into a principal
        /// handle.
        /// </summary>
        protected ISecurityConverter SecurityConverter { get { return ObjectFactory.GetService<ISecurityConverter>(); } }

        /// <summary>
        /// Each call replaces both Lazy fields with new ones, so managers built from an earlier
        /// call are no longer reached through this controller; the return value is null on every
        /// call.
        /// </summary>
        public object Initialize(IExecutionTarget et)
        {
            // The identity manager is built on first use, for the target given here.
            _identitymanager = new Lazy<IdentityManager>(() => new IdentityManager(et));
            // Domain manager creation is deferred because it may execute a command on a parent
            // target.
            _domainmanager = new Lazy<IDomainManager>(() => AcquireDomainManager(et));
            return null;
        }

        /// <summary>
        /// A child target shares its parent's domain manager, obtained by running the get command
        /// there; only a target without a parent creates its own.
        /// </summary>
        private IDomainManager AcquireDomainManager(IExecutionTarget target)
        {
            IDomainManager r;

            IExecutionTarget p;

            // The parent target, when present, is asked for its domain manager instead of a new
            // one being created here.
            if (target.TryGetParentTarget(out p))
            {
                // The get command runs on the parent target, and the manager it returns is
                // extracted into r.
                p.ExecuteExtract<IDomainManager>(out r, new DomainManagerGetCommand());
            }
            else
            {
                // A target with no parent owns a domain manager bound to itself, which its
                // children then obtain through the get command.
                r = new DomainManager(target);
            }

            return r;
        }

        public IEnumerable<Type> GetCommands()
        {
            // A new type set is created on every call, and its types are returned.
            return new IdentityCommandTypeSet().GetTypes();
        }

        /// <summary>
        /// Reading either property before Initialize fails because the lazy fields are still null.
        /// </summary>
        private IdentityManager IdentityManager { get { return _identitymanager.Value; } }
        /// <summary>
        /// Protected so that derived controllers can reach the shared domain manager; the first
        /// read triggers AcquireDomainManager.
        /// </summary>
        protected IDomainManager DomainManager { get { return _domainmanager.Value;  } }

        //---------------------------------------------------------------------
        protected virtual IDomainManager ExecuteDomainManagerGet(IExecutionContext ec, DomainManagerGetCommand node)
        {
            // Returns the shared domain manager and creates it on first use, so a child target
            // that sends the get command to this target receives this instance.
            return DomainManager;
        }

        protected virtual IIdentityManager ExecuteIdentityManagerGet(IExecutionContext ec, IdentityManagerGetCommand node)
        {
            // Exposes the identity manager through its interface, building it here if no earlier
            // handler has done so.
            return IdentityManager;
        }

        //---------------------------------------------------------------------
        protected IPrincipalHandle ExecuteIdentityOpen(IExecutionContext ec, IdentityOpenCommand node)
        {
            // Each option on the command node is copied onto the open operation; unlike register,
            // no identity manager is passed in.
            return new IdentityOpenOperation(ec)
                .WithLocator(node.Locator)
                .WithHostIdentity(node.HostIdentity)
                .WithCallerIdentity(node.CallerIdentity)
                .WithKeyStore(node.KeyStore)
                .WithKeyLabel(node.KeyLabel)
                .WithCollection(node.Collection)
                .WithForceCreate(node.ForceCreate)
                .WithSetDefault(node.SetDefault)
                .WithExplicitIntents(node.ExplicitIntents)
                .Execute();
        }

        protected IPrincipalHandle ExecuteIdentityMapPrincipal(IExecutionContext ec, IdentityMapPrincipalCommand node)
        {
            // The command argument is passed straight to the identity manager, and its principal
            // handle is returned unchanged.
            IPrincipalHandle result = IdentityManager.MapPrincipal(node.Argument);
            return result;
        }

        protected IPrincipalHandle ExecuteIdentityOpenByName(IExecutionContext ec, IdentityOpenByNameCommand node)
        {
            // Matches the primary name ignoring case and culture; with several matches the first
            // is returned, with none the result is null.
            IPrincipalHandle result = IdentityManager.Query(p => p.PrimaryName.Equals(node.Name,
                StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();

            return result;
        }

        protected IPrincipalHandle ExecuteIdentityRegister(IExecutionContext ec, IdentityRegisterCommand node)
        {
            // Registration runs against this target's identity manager, with the key store and
            // no-wait flag taken from the node.
            return new IdentityRegisterOperation(ec)
                .WithManager(IdentityManager)
                .WithArgument(node.Argument)
                .WithKeyStore(node.KeyStore)
                .WithNoWait(node.NoWait)
                .Execute();
        }

        /// <summary>
        /// The global:: prefix is needed because inside QUASADEX.Identity the name Security would
        /// otherwise resolve to the QUASADEX.Security namespace instead of the top-level Security
        /// namespace.
        /// </summary>
        protected global::Security.ISecurityPrincipal ExecuteIdentityAcquire(IExecutionContext ec, IdentityAcquireCommand node)
        {
            return new IdentityAcquireOperation(ec)
                .WithHostingIdentity(node.HostingIdentity)
                .WithAuthentication(node.Authentication)
                .WithRequestedName(node.RequestedName)
                .Execute();
        }

        //---------------------------------------------------------------------------
        protected IPrincipalHandle ExecuteCertificateLoad(IExecutionContext ec, CertificateLoadCommand node)
        {
            // The whole command node is handed to the operation together with the identity manager
            // that will hold the loaded certificate's principal.
            return new CertificateLoadOperation(ec)
                .WithManager(IdentityManager)
                .WithNode(node)
                .Execute();
        }

        //---------------------------------------------------------------------
        protected virtual object ExecuteIdentityReferenceCreate(IExecutionContext ec, IdentityReferenceCreateCommand node)
        {
            // The operation reads what it needs from the node itself; no manager is involved.
            object result = new IdentityReferenceCreateOperation(ec)
                .WithNode(node)
                .Execute();

            return result;
        }

        //---------------------------------------------------------------------
        protected virtual object[] ExecuteIdentityStatus(IExecutionContext ec, IdentityStatusCommand node)
        {
            // Status is computed for the node's subject with its modifiers, and the operation's
            // array is returned as is.
            var result = new IdentityStatusOperation(ec)
                .WithArgument(node.Subject)
                .WithModifiers(node.Modifiers)
                .Execute();

            return result;
        }

        //---------------------------------------------------------------------
        protected virtual IdentityLocatorCollection ExecuteIdentitySelect(IExecutionContext ec, IdentitySelectCommand node)
        {
            // Selection needs only the argument and returns a collection of identity locators.
            return new IdentitySelectOperation(ec)
                .WithArgument(node.Argument)
                .Execute();
        }

        //---------------------------------------------------------------------
        protected virtual object ExecuteIdentityList(IExecutionContext ec, IdentityListCommand node)
        {
            // Listing uses the identity manager and the node, and the result is returned as an
            // untyped object.
            return new IdentityListOperation(ec)
                .WithManager(IdentityManager)
                .WithNode(node)
                .Execute();
        }

        //---------------------------------------------------------------------
        protected virtual object[] ExecuteIdentityPublish(IExecutionContext ec, IdentityPublishCommand node)
        {
            // Publishing reads its settings from the node and returns the operation's array of
            // results.
            return new IdentityPublishOperation(ec)
                .WithNode(node)
                .Execute();
        }

        //---------------------------------------------------------------------
        protected virtual object ExecuteIdentityInformationQuery(IExecutionContext ec, IdentityInquiryCommand node)
        {
            // The inquiry operation reads its settings from the node and needs no manager.
            return new IdentityInquiryOperation(ec)
                .WithNode(node)
                .Execute();
        }

        //---------------------------------------------------------------------
        protected virtual object ExecuteIdentityRevoke(IExecutionContext ec, IdentityRevokeCommand node)
        {
            // Revocation is driven entirely by the node; no manager is passed.
            object result = new IdentityRevokeOperation(ec)
                .WithNode(node)
                .Execute();

            return result;
        }

        //---------------------------------------------------------------------
        protected virtual object ExecuteIdentityResolve(IExecutionContext ec,
            IdentityResolveCommand node)
        {
            // Filled either by the early return of an existing principal or by the resolve
            // operation.
            object result;
            // The name may be a command or a variable; either is first reduced to its value before
            // resolution.
            object argument = node.Name;

            // A command whose result is an identity is run through CommandExecuteRule, and its
            // result replaces the argument.
            if (argument is ICommandWithIdentityResult)
            {
                argument = new CommandExecuteRule().Apply(ec,
                    argument);
            }
            else if (argument is IVariableIdentifier)
            {
                // A variable identifier is replaced by the value extracted through
                // VariableExtractionConversionRule.
                argument = new VariableExtractionConversionRule().Apply(ec,
                    argument);
            }

            // An argument that is already a security principal is returned directly, skipping the
            // resolve operation and its actor, scope and catalog settings.
            if (argument is global::Security.ISecurityPrincipal)
            {
                // For example, a variable that already holds a security principal ends up here,
                // and the principal itself is returned.
                result = argument;
                return result;
            }

            // Anything else, such as a plain name that matched neither check above, reaches the
            // resolve operation unchanged, along with actor, scope, private-key request and
            // catalogs from the node.
            result = new IdentityResolveOperation(ec)
                .WithActor(node.Actor)
                .WithScope(node.Scope)
                .WithPrivateRequested(node.AcquirePrivate)
                .WithCatalogs(node.Catalogs)
                .WithArgument(argument)
                .Execute();

            return result;
        }

        //---------------------------------------------------------------------
        protected virtual global::Security.ISecurityPrincipal ExecuteIdentityLookup(IExecutionContext ec, IdentityLookupCommand node)
        {
            // Lookup runs against the identity manager and returns a security principal for the
            // argument.
            return new IdentityLookupOperation(ec)
                .WithManager(IdentityManager)
                .WithArgument(node.Argument)
                .Execute();
        }

        //---------------------------------------------------------------------
        protected virtual IPrincipalHandle ExecuteIdentityGetDefault(IExecutionContext ec, IdentityGetDefaultCommand node)
        {
            // May be null when no default principal has been set.
            var result = IdentityManager.DefaultPrincipal;
            return result;
        }

        protected virtual void ExecuteIdentitySetDefault(IExecutionContext ec, IdentitySetDefaultCommand node)
        {
            // Setting the default goes through an operation holding the identity manager, so later
            // get-default calls read what it stores there.
            new IdentitySetDefaultOperation(ec)
                .WithManager(IdentityManager)
                .WithNode(node)
                .Execute();
        }

        //---------------------------------------------------------------------
        protected virtual void ExecuteIdentityTrustSet(IExecutionContext ec, IdentityTrustSetCommand node)
        {
            // The kind of argument decides where trust is set; each branch returns or throws, so
            // the order of the checks matters.
            object subject = node.Subject;
            // The argument's runtime type selects one of the branches below.
            object argument = node.Argument;

            // Key trust elements carry their own key identifiers, so a subject is only logged as a
            // warning and otherwise ignored.
            if (argument is KeyTrustElement kte)
            {
                if (subject != null)
                {
                    Log.Warning("[ExecuteIdentityTrustSet] should not have a subject here.");
                }

                // Example: with two key identifiers and three Intent entries, SetKeyTrust runs
                // twice, once for each identifier, each time with the same three intents and the
                // node's evidence.
                foreach (object id in kte.KeyIdentifiers)
                {
                    // Only the Intent elements of the intents are applied, once per key
                    // identifier.
                    IdentityManager.SetKeyTrust(ec, id, kte.Intents.OfType<Intent>(), node.Evidence);
                }

                // Key trust elements stop here, so the checks below never see them.
                return;
            }

            // A trust collection is applied to the primary trust collection, so any subject is
            // rejected.
            if (argument is ITrustCollection)
            {
                // In this case we will be setting the trust in the primary
                // trust collection. There should not be a subject arg.
                if (subject == null)
                {
                    // The collection object from the argument is passed to the identity manager as
                    // is.
                    IdentityManager.SetTrust(argument as ITrustCollection);
                    return;
                }

                // Thrown without a message when a subject was supplied together with a trust
                // collection.
                throw new InvalidOperationException();
            }

            // A single trust statement is added to the primary trust collection and also refuses a
            // subject.
            if (argument is TrustStatement ts)
            {
                if (subject == null)
                {
                    // The statement is added to the identity manager's current trust collection,
                    // the same one the trust get handler returns when it has no argument.
                    IdentityManager.Trust.Add(ts);
                    return;
                }

                // Thrown without a message when a subject was supplied together with a single
                // statement.
                throw new InvalidOperationException();
            }

            //------------
            if (argument is Intent intent)
            {
                // The subject is resolved before the null check, so a null subject reaches
                // GetPrincipal before the argument exception is thrown.
                var resolvedprincipal = ec.GetPrincipal(subject);

                if (subject != null)
                {
                    // Trust is keyed by the resolved principal's key identifier, with a
                    // one-element intent array.
                    IdentityManager.SetKeyTrust(ec, resolvedprincipal.KeyID, new Intent[] { intent }, node.Evidence);
                    return;
                }

                // Reached only when the subject is null and GetPrincipal has returned without
                // throwing.
                throw new ControllerArgumentException(this, $"requires a principal.");
            }

            // Any other argument type cannot be trusted.
            throw new ControllerArgumentException(this, $"unable to trust [{argument}].");
        }

        protected virtual ITrustCollection ExecuteIdentityTrustGet(IExecutionContext ec, TrustGetCommand node)
        {
            // Set from either the identity manager or a principal handle, depending on whether the
            // node has an argument.
            ITrustCollection tc;

            // Without an argument the primary trust collection is returned; otherwise the trust of
            // the converted principal.
            if (node.Argument == null)
            {
                tc = IdentityManager.Trust;
            }
            else
            {
                // The argument is converted to a principal handle, and that handle's own trust
                // collection is returned.
                IPrincipalHandle ph = SecurityConverter
                    .ConvertToPrincipalHandle(ec, node.Argument, false, null);

                tc = ph.Trust;
            }

            return tc;
        }

        protected virtual void ExecuteTrustRequery(IExecutionContext ec, TrustRequeryCommand node)
        {
            // The node carries no options; the whole requery is left to the identity manager.
            IdentityManager.RequeryAll();
        }

        //-----------------------------------------------------------------
        protected virtual ServiceLocator ExecuteIdentityServiceInquiry(IExecutionContext ec, IdentityServiceInquiryCommand node)
        {
            // The operation reads the service query from the node and returns a service locator.
            var sl = new IdentityServiceInquiryOperation(ec)
                .WithNode(node)
                .Execute();

            return sl;
        }

        //---------------------------------------------------------------------
        protected virtual bool ExecuteIdentityQualify(IExecutionContext ec, IdentityQualifyCommand node)
        {
            // The argument is converted once, and the same handle is then checked against each
            // condition.
            IPrincipalHandle ph = SecurityConverter
                .ConvertToPrincipalHandle(ec, node.Argument, false, null);

            // All conditions must hold; an empty condition list yields true.
            return node.Conditions.All(c => ph.CheckCondition(c));
        }

        //---------------------------------------------------------------------
        protected virtual ICredentialObject ExecuteIdentityCredentialCreate(IExecutionContext ec, IdentityCredentialCreateCommand node)
        {
            // The node's realm is given to the factory as its scope, with user name, password and
            // actor copied unchanged.
            return new CredentialFactory(ec)
                .WithScope(node.Realm)
                .WithUserName(node.UserName)
                .WithPassword(node.Password)
                .WithActor(node.Actor)
                .Create();
        }

        //---------------------------------------------------------------------
        protected virtual object ExecuteIdentityPairing(IExecutionContext ec, IdentityPairingCommand node)
        {
            // Pairing is driven entirely by the node, and the operation's result is returned
            // untyped.
            return new IdentityPairingOperation(ec)
                .WithNode(node)
                .Execute();
        }

        //---------------------------------------------------------------------
        protected virtual object ExecuteDomainManifestResolve(IExecutionContext ec, DomainManifestResolveCommand node)
        {
            // Manifest resolution runs against the shared domain manager, with storage, requery,
            // desired output and no-wait taken from the node.
            return new DomainManifestResolveOperation(ec)
                .WithManager(DomainManager)
                .WithDomain(node.Domain)
                .WithStorage(node.Storage)
                .WithRequery(node.Requery)
                .WithDesiredOutput(node.DesiredOutput)
                .WithNoWait(node.NoWait)
                .Execute();
        }

        protected virtual object ExecuteDomainStrategy(IExecutionContext ec, DomainStrategyCommand node)
        {
            // The strategy operation runs against the domain manager with the node's acquirer and
            // actions.
            return new DomainStrategyOperation(ec)
                .WithManager(DomainManager)
                .WithAcquirer(node.Acquirer)
                .WithActions(node.Actions)
                .Execute();
        }

        //---------------------------------------------------------------------
        protected virtual void ExecuteDomainManifestChanged(IExecutionContext ec, DomainManifestChangedCommand node)
        {
            // The handle is converted first so the identity manager receives a domain handle
            // whatever form the command carried.
            var handle = DomainConverter.ConvertToDomainHandle(ec, node.DomainHandle);

            // Although this is a domain command, the change is reported to the identity manager,
            // which links the two managers.
            IdentityManager.DomainChanged(handle);
        }

        protected virtual IDomainHandle ExecuteDomainManifestLoad(IExecutionContext ec, DomainManifestLoadCommand node)
        {
            // Loading a manifest uses the domain manager and the node and returns a domain handle.
            return new DomainManifestLoadOperation(ec)
                .WithManager(DomainManager)
                .WithNode(node)
                .Execute();
        }

        //---------------------------------------------------------------------
        protected virtual ServiceLocator ExecuteDomainServiceInquiry(IExecutionContext ec, DomainServiceInquiryCommand node)
        {
            // Asks the domain manager, for the node's domain, about the service named by its
            // specifier, and returns the locator.
            var opts = new DomainServiceInquiryOperation(ec)
                .WithManager(DomainManager)
                .WithDomain(node.Domain)
                .WithService(node.Specifier)
                .Execute();

            return opts;
        }

        protected virtual IPublicationRecord ExecuteDomainManifestCatalogSearch(IExecutionContext ec, DomainManifestCatalogSearchCommand node)
        {
            // The catalog search is driven by the node alone and returns a publication record.
            return new DomainManifestCatalogSearchOperation(ec)
                .WithNode(node)
                .Execute();
        }

        protected virtual DomainStatusResult ExecuteDomainStatus(IExecutionContext ec, DomainStatusCommand node)
        {
            // Status is computed by an operation holding the domain manager, for the node's
            // domain.
            return new DomainStatusOperation(ec)
                .WithDomainManager(DomainManager)
                .WithArgument(node.Domain)
                .Execute();
        }

        protected virtual object ExecuteDomainList(IExecutionContext ec, DomainListCommand node)
        {
            // The domain collection is read from the domain manager using the current execution
            // context.
            var result = DomainManager.GetDomainCollection(ec);
            return result;
        }

        protected virtual IDomainHandle ExecuteDomainLookup(IExecutionContext ec, DomainLookupCommand node)
        {
            // The command argument is converted into a domain specifier before the lookup,
            // whatever form it had.
            var spec = DomainConverter.ConvertToDomainSpecifier(ec, node.Argument);
            // Lookup here harvests resolution actions and requires a complete domain.
            var result = DomainManager.Lookup(ec, spec);

            return result;
        }

        protected virtual IDomainHandle ExecuteDomainAcquire(IExecutionContext ec, DomainAcquireCommand node)
        {
            // Acquiring a domain goes through an operation holding the domain manager and returns
            // the acquired domain's handle.
            var result = new DomainAcquireOperation(ec)
                .WithManager(DomainManager)
                .WithDomain(node.Domain)
                .Execute();

            return result;
        }

        //--------------------------------------------------------------------
        protected virtual IGroupHandle ExecuteGroupCreate(IExecutionContext ec, GroupCreateCommand node)
        {
            // Group creation uses the identity manager, not the domain manager, together with the
            // node.
            return new GroupCreateOperation(ec)
                .WithManager(IdentityManager)
                .WithNode(node)
                .Execute();
        }
    }
}
