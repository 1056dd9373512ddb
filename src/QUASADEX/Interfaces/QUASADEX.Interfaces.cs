/*
 * Declares the contracts that QUASADEX components program against: platform home and storage
 * setup, principals and trust, routing and sessions, storage and stream caching, publication
 * records, server handlers, URL resolution and workspace items. No behaviour is implemented here;
 * each interface fixes only member names, parameter types and default argument values. Several
 * contracts are built by inheritance, for example IPrincipalHandle gathers many handle and object
 * capabilities, IRemotePrincipalHandle extends it, and IPublicationRecord extends
 * IReadOnlyPublicationRecord. Asynchronous work is expressed through completion callbacks such as
 * Action<object, Exception> or Action<Exception> and through optional wait flags, never through
 * task types.
 */
using QUASADEX.Commands;
using QUASADEX.Commands.Catalog.Results;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Platform;
using QUASADEX.Commands.Presentation;
using QUASADEX.Commands.Presentation.Results;
using QUASADEX.Commands.Publication.Elements;
using QUASADEX.Commands.Routing;
using QUASADEX.Commands.Security;
using QUASADEX.Commands.Session;
using QUASADEX.Commands.Storage;
using QUASADEX.Commands.Workspace;
using QUASADEX.ContentTypes;
using QUASADEX.Interfaces.Routing;
using QUASADEX.Requisites;
using QUASADEX.StereoTypes;
using QUASADEX.Trust;
using Communication.Interfaces;
using Common;
using Common.Html;
using Cube.Interface;
using Security.Interfaces.Authentication;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace QUASADEX.Interfaces {
	/// <summary>
	/// Groups home selection, default storage, platform directories, trust installation and named
	/// properties. GetHomeDomainHandle needs its wait flag passed explicitly, while GetHomeStorage
	/// and ConcludeStorageAcquisition use true when the argument is omitted.
	/// </summary>
	[ObjectFactory]
	public interface IPlatformManager {
		AdapterStorageLocator AdapterHomeStorageLocator { get; }

		DomainSpecifier Home { get; }
		RequisiteCollection Requisites { get; }
		string HomeDomain { get; }
		bool IsHomeless { get; }
		bool IsReady { get; }

		/// <summary>
		/// IsHomeless is the read side of SetHomeless; SetHomeBase instead takes an execution
		/// context plus an untyped argument, so the forms it accepts are up to the implementation.
		/// </summary>
		void SetHomeless();

		void SetHomeBase(IExecutionContext ec, object argument);

		void SetDefaultStorage(object argument);

		/// <summary>
		/// SetProperty and GetProperty form an untyped name-value store; values come back as
		/// object, so callers must cast them.
		/// </summary>
		void SetProperty(string name, object value);

		object GetProperty(string name);

		string GetDirectory(PlatformDirectorySpecifier specifier);

		/// <summary>
		/// Returns a bool, so a caller should check it rather than assume the local path was
		/// accepted.
		/// </summary>
		bool SetDirectory(PlatformDirectorySpecifier specifier, string localpath);

		/// <summary>
		/// Three trust installers: built-in operator names as strings, an initial list from an
		/// untyped argument, and a list tied to a domain handle; each takes the execution context
		/// first.
		/// </summary>
		void InstallTrustedOperators(IExecutionContext ec, IEnumerable<string> builtintrust);

		void InstallInitialTrustList(IExecutionContext ec, object argument);

		void InstallDomainTrustList(IExecutionContext ec, IDomainHandle h);

		StorageLocator GetDefaultStorage(object argument);

		void ConcludeStorageAcquisition(bool wait = true);

		void ConcludeHomeSelection();

		void ConfigureApplicationDirectory();

		IDomainHandle GetHomeDomainHandle(bool wait);

		IStorageHandle GetHomeStorage(bool wait = true);
	}

	/// <summary>
	/// Answers whether a key, given by its identifier string, is trusted for an intent; the intent
	/// is untyped, like the intent parameter of ITrustCollection.Qualify.
	/// </summary>
	[ObjectFactory]
	public interface IPlatformTrustManager {
		bool IsTrustedKey(string keyid, object intent);
	}

	/// <summary>
	/// The policy key is raw bytes; IStorageWithPolicies exposes a sequence of keys in the same
	/// byte[] form.
	/// </summary>
	public interface IPolicyHandle : IHandleObject {
		byte[] PolicyKey { get; }
	}

	[ObjectFactory]
	public interface IPostalAddressValidator {
		/// <summary>
		/// Normalize builds an element from any number of loose strings, and Validate takes and
		/// returns an element, so the types allow Validate(Normalize(...)).
		/// </summary>
		PostalLocationElement Normalize(params string[] arguments);
		PostalLocationElement Validate(PostalLocationElement argument);
	}

	public interface IPresentationControl {
		void NavigateTo(PresentationControlParameters p);
	}

	public interface IPrincipalAccessControl {
		/// <summary>
		/// Device keys are referenced by identifier string; IsDeviceKeyGranted is the query
		/// counterpart of GrantDeviceKey.
		/// </summary>
		void GrantDeviceKey(string keyid);
		bool IsDeviceKeyGranted(string keyid);
	}

	public interface IPrincipalGroupMembership {
		IEnumerable<IIdentityReference> MemberOf { get; }
	}

	/// <summary>
	/// Inherits naming, certificates, trust, state, URI, attachments, service lookup and web cookie
	/// management from its bases, then adds readiness, freshness, storage and domain members.
	/// Freshness is exposed through IsFresh and LastValidated and changed through Refresh and the
	/// three Invalidate methods.
	/// </summary>
	public interface IPrincipalHandle
		: IHandle, IGroupHandle, IHandleWithDisplayName, IHandleObject, global::Security.ISecurityPrincipal, IServiceProvider, IHandleAttachments, IObjectWithCertificates, IObjectWithAssignedName, IObjectInformationSource, IObjectWithTrustCollection, IObjectWithState, IObjectWithURI, IWebCookieManager {
		string DisplayName { get; }
		string PrimaryName { get; }
		string QualifiedName { get; }
		bool IsSelfSigned { get; }
		bool IsFresh { get; }
		bool IsReady { get; }
		IKeyStoreHandle KeyStore { get; }
		DateTime LastValidated { get; }
		object Status { get; }
		IStorageHandle UserStorage { get; }
		StorageLocator UserStorageLocator { get; }
		IDomainHandle Domain { get; }

		/// <summary>
		/// Same signature as IPrincipalReferenceSource.GetIdentityReference, including the Default
		/// kind when no argument is given.
		/// </summary>
		IIdentityReference GetIdentityReference(PrincipalReferenceKind kind = PrincipalReferenceKind.Default);

		DomainSpecifier GetHostingDomain();

		bool SetTrust(object trust);

		void UpdateCertificate(IKeyStoreHandle ks, global::Security.ICertificate certificate);

		/// <summary>
		/// Returns a principal handle rather than void, so a caller should continue with the
		/// returned handle; the signature does not require it to be this instance.
		/// </summary>
		IPrincipalHandle LoadCertificate(IExecutionContext ec, global::Security.ICertificate argument);

		/// <summary>
		/// Takes no timeout or callback; IsReady offers a check that does not wait.
		/// </summary>
		void WaitReady();

		bool CheckCondition(IdentityCondition condition);

		/// <summary>
		/// Unlike IPrincipalServices.GetServiceLocator, the protocol argument is optional here and
		/// defaults to null.
		/// </summary>
		ServiceLocator GetServiceLocator(ServiceSpecifier service, object protocol = null);

		/// <summary>
		/// Called with no argument, the option is PrincipalRefreshOption.Refresh.
		/// </summary>
		void Refresh(PrincipalRefreshOption options = PrincipalRefreshOption.Refresh);

		void InvalidateFreshness();

		void InvalidateInformation(params object[] arguments);

		void InvalidateTrust();

		/// <summary>
		/// Diagnostic strings, kept apart from DisplayName, PrimaryName and QualifiedName.
		/// </summary>
		string DebugLineName { get; }
		string DebugState { get; }
	}

	public interface IPrincipalReferenceSource {
		IIdentityReference GetIdentityReference(PrincipalReferenceKind kind = PrincipalReferenceKind.Default);
	}

	public interface IPrincipalSearch {
		global::Security.ISecurityPrincipal QueryPrincipal(object argument);
	}

	public interface IPrincipalServices {
		ServiceLocator GetServiceLocator(ServiceSpecifier service, object protocol);
	}

	/// <summary>
	/// Exposes a trust collection with its own IsReady and IsFresh flags; Requery returns nothing,
	/// so its effect can only be seen through these properties.
	/// </summary>
	public interface IPrincipalTrust {
		bool IsReady { get; }
		bool IsFresh { get; }
		ITrustCollection Trust { get; }
		void Requery();
	}

	/// <summary>
	/// Work is measured in double amounts. SetTotalWork must be told whether to accumulate, whereas
	/// WorkCompleted accumulates unless told otherwise. SetTotalWork, WorkCompleted and
	/// TaskTerminated all accept an optional context object, and TaskTerminated can carry a failure
	/// as an Exception.
	/// </summary>
	public interface IProgressReporter
		: IObjectWithURI {
		double FractionCompleted { get; }
		string Label { get; }
		void SetTotalWork(double amount, bool accumulate, object context = null);
		void WorkCompleted(double amount, bool accumulate = true, object context = null);
		void TaskTerminated(object context = null, Exception error = null);
		void SetLabel(string label);
	}

	/// <summary>
	/// Creates a reporter for a target and owner, identified by a task URI; the label may be
	/// omitted and set later through SetLabel.
	/// </summary>
	[ObjectFactory]
	public interface IProgressReporterFactory {
		IProgressReporter CreateProgressReporter(IExecutionTarget target, object owner, string taskuri, string label = null);
	}

	public interface IPublicationCache {
		IPublicationRecord Lookup(IExecutionContext ec, CatalogResultItem argument);
	}

	public interface IPublicationCollectionElement {
		List<object> Items { get; }
	}

	/// <summary>
	/// Connect returns nothing, and the store exposes an Error property next to
	/// PublicationDescriptors, so a caller can check Error after connecting.
	/// </summary>
	[ObjectFactory]
	public interface IPublicationFileStore
		: IServiceProvider {
		Exception Error { get; }
		IEnumerable<QUASADEX.Commands.Publication.PublicationDescriptor> PublicationDescriptors { get; }

		void Connect(object argument);
	}

	/// <summary>
	/// Bundles the content stream and its untyped content type with catalog, publication and
	/// document identifiers and the items to render.
	/// </summary>
	public interface IPublicationHtmlParameters {
		IEnumerable<object> Items { get; }
		Stream Content { get; }
		object ContentType { get; }
		string CatalogURI { get; }
		string PublicationIdentifier { get; }
		string DocumentIdentifier { get; }
		IEnumerable<object> GetRenderingParameters();
	}

	/// <summary>
	/// AddItem is the only member added to IReadOnlyPublicationRecord, so consumers that must not
	/// change a record can be given the read-only view.
	/// </summary>
	[ObjectFactory]
	public interface IPublicationRecord : IReadOnlyPublicationRecord {
		void AddItem(object item);
	}

	/// <summary>
	/// Errors are added as Exception objects, next to the primary signer, the validated elements
	/// and the publication kind.
	/// </summary>
	public interface IPublicationValidationContext {
		IPrincipalHandle PrimarySigner { get; }
		IEnumerable<object> ValidatedElements { get; }
		PublicationKind PublicationKind { get; }

		void AddError(Exception error);
	}

	/// <summary>
	/// Each Check method takes one aspect: kind, signer, participant or element. Only CheckElement
	/// returns a value, and Check takes no arguments.
	/// </summary>
	public interface IPublicationValidator {
		void CheckPublicationKind(PublicationKind status);
		void CheckSigner(IPrincipalHandle signer);
		void CheckParticipant(IParticipant participant);
		object CheckElement(object element);

		void Check();
	}

	/// <summary>
	/// CreateAgent turns RatingAgentParameters into an agent that is then fed and read.
	/// </summary>
	public interface IRatingAgency {
		IRatingAgent CreateAgent(RatingAgentParameters parameters);
	}

	public interface IRatingAgent {
		/// <summary>
		/// Returns IRatingAgent so it can be chained before Read, which takes a maximum count and a
		/// skip; Read(10, 20) asks for at most 10 results after skipping 20.
		/// </summary>
		IRatingAgent WithItems(IEnumerable<object> arguments);

		IEnumerable<object> Read(int maxcount, int skip);
	}

	public interface IReadOnlyPublicationRecord
		: IHandleObject, IHandleAttachments {
		IEnumerable<object> Items { get; }

		QUASADEX.Commands.Publication.PublicationDescriptor GetPublicationDescriptor();

		/// <summary>
		/// Unlike Items and GetPublicationDescriptor, listing signers needs an execution context.
		/// </summary>
		IEnumerable<global::Security.ISecurityPrincipal> GetSigners(IExecutionContext ec);
	}

	/// <summary>
	/// Pairs a key with an ObjectState disposition.
	/// </summary>
	public interface IRecordDisposition {
		object GetKey();

		ObjectState GetDisposition();
	}

	public interface IRecordSourceConverterOptions {
		bool SuppressTitle { get; }
		bool SuppressHeader { get; }
	}

	[ObjectFactory]
	public interface IRecordSourceToHtmlConverter {
		void Write(IHtmlWriter writer, IRecordSource source);
	}

	/// <summary>
	/// AddRef and Close are the only operations; RefCount and IsClosed expose their effect.
	/// </summary>
	public interface IReferenceCountedObject {
		bool IsClosed { get; }
		int RefCount { get; }

		void AddRef();

		void Close();
	}

	public interface IRemoteAuthorityHandle
		: IAuthorityHandle, IObjectWithPrincipal, IServiceProvider {
		/// <summary>
		/// Both arguments are optional, so a connector can be created with no caller principal and
		/// no connector parameters.
		/// </summary>
		IAuthorityConnector CreateConnector(global::Security.ISecurityPrincipal caller = null, AuthorityConnectorParameters conpar = null);
	}

	/// <summary>
	/// Disposable target whose Connect returns an IExecutionTarget instead of void; Actor and
	/// InterfaceTypeSet can be set, while RemoteIdentity is read-only.
	/// </summary>
	public interface IRemoteExecutionTarget
		: IExecutionTarget, IDisposable {
		Common.ITypeSet InterfaceTypeSet { get; set; }
		IPrincipalHandle Actor { get; set; }
		IPrincipalHandle RemoteIdentity { get; }

		IExecutionTarget Connect();

		void Disconnect();

		SessionStatusResult GetStatus();
	}

	[ObjectFactory]
	public interface IRemotePrincipalHandle
		: IPrincipalHandle {
		/// <summary>
		/// Returns the handle type itself, so creating and initializing a handle can be written as
		/// one expression.
		/// </summary>
		IRemotePrincipalHandle Initialize();
	}

	public interface IRemotePrincipalManager {
		global::Security.ISecurityPrincipal HostIdentity { get; }

		RemotePrincipalHostingStatus QueryHostingStatus(string name);

		/// <summary>
		/// Hosted identities are found by name; acquiring one also takes the caller principal.
		/// </summary>
		global::Security.ISecurityPrincipal AcquireHostedIdentity(string name, global::Security.ISecurityPrincipal caller);
	}

	public interface IReportingAcceptor {
		/// <summary>
		/// Answers a submitted report stream with a stream, the same type
		/// IReportingSource.SetReportReceipt takes as a receipt.
		/// </summary>
		Stream SubmitReport(Stream report);
	}

	public interface IReportingSource {
		Stream GetPendingReport(string specifier);

		object SetReportReceipt(string specifier, Stream receipt);

		/// <summary>
		/// The completion is a parameterless Action, so it carries no error.
		/// </summary>
		void Flush(Action completion);
	}

	public interface IRequireExecutionTarget {
		IExecutionTarget Target { get; set; }
	}

	public interface IRequisiteEnabler {
		/// <summary>
		/// Reports through a callback taking a value and an Exception; IServiceChecker and
		/// IWorkspaceElement.SatisfyAcquire use the same callback shape.
		/// </summary>
		void TryAcquire(Action<object, Exception> callback);
	}

	/// <summary>
	/// Holds the same pair that the acquisition callbacks deliver: a value and an error.
	/// </summary>
	public interface IRequisiteValue {
		object Value { get; }
		Exception Error { get; }
	}

	[ObjectFactory]
	public interface IResourceManagerFactory {
		string ModuleName { get; set; }

		/// <summary>
		/// The language is optional; ModuleName is settable alongside this method.
		/// </summary>
		IHtmlResourceManager LoadDefaultResource(string language = null);
	}

	/// <summary>
	/// Write accepts any object; Stack lists converters, each pairing a Converter with its
	/// Argument, and IsNested is settable.
	/// </summary>
	public interface IResultWriter
		: IServiceProvider {
		IEnumerable<IResultWriterConverter> Stack { get; }
		bool IsNested { get; set; }

		event ResultWriterContentEventHandler OnContentBefore;

		void Write(object result);
	}

	public interface IResultWriterConverter {
		object Argument { get; }
		object Converter { get; }
	}

	public interface IResultWriterEvents {
		void TriggerContentEvent(ResultWriterContentEventArgs e);
	}

	/// <summary>
	/// Takes an identity, type set, level and log sink, binds network end points and registers
	/// objects for routing. Of the three Connect overloads, only the TargetLocator form returns an
	/// IRoutingServiceAddress, the type RegisterSessionMonitor takes.
	/// </summary>
	[ObjectFactory]
	public interface IRouter {
		bool HasIdentity { get; }
		bool HasBindings { get; }

		SessionIdentifier RouterIdentifier { get; }

		event RouterEventHandler SessionConnected;

		void SetIdentity(global::Security.ISecurityPrincipal principal);

		void SetTypeSet(TypeCollection types);

		void SetLevel(RouterLevel level);

		void SetLogSink(IExecutionLogSink logsink);

		IRouterBinding Bind(IRouterNetworkEndPoint ep);

		void ActivateAnnouncer(Type announcertype);

		/// <summary>
		/// p defaults to null and nowait to false, so Register(x) uses no parameters and does not
		/// set nowait.
		/// </summary>
		IRouterBinding Register(object argument, RouterRegistrationParameters p = null, bool nowait = false);

		void UnRegister(object argument);

		IRoutingServiceAddress Connect(TargetLocator locator, IPrincipalHandle actor, RoutingConnectionTag tag = null);

		void Connect(NetworkEndPointDescriptor ep, RoutingConnectionTag tag = null);

		void Connect(IRouterNetworkEndPoint rep, RoutingConnectionTag tag = null);

		/// <summary>
		/// A request carries a response handler; SubmitResponse takes only the origin and the
		/// message.
		/// </summary>
		void SubmitRequest(object origin, CommandMessage request, CommandRouterEventHandler responsehandler);

		void SubmitResponse(object origin, CommandMessage message);

		QUASADEX.Commands.Routing.Results.RouterLookupResult LookupRoute(object argument);

		/// <summary>
		/// The timeout has no default and must always be given.
		/// </summary>
		IEnumerable<SessionIdentifier> QueryService(ServiceSpecifier service, int timeout);

		IEnumerable<SessionStatusResult> GetSessions();

		QUASADEX.Commands.Routing.Results.RouterStatusResult GetStatus();

		QUASADEX.Commands.Session.TargetLocator GetPublicLocator(SessionIdentifier targetid);

		void RegisterSessionMonitor(IRoutingServiceAddress ra, bool enable, RoutingServiceMonitor callback);

		string ToDebugString();
	}

	public interface IRouterClient {
		void SetRouter(IRouter router
		);
	}

	public interface IRouterNetworkEndPoint {
		string NetworkIdentifier { get; }
		NetworkEndPointDescriptor SelectedEndPoint { get; }

		/// <summary>
		/// The selector is optional; SelectEndPoint sets the descriptor that SelectedEndPoint
		/// reports.
		/// </summary>
		IEnumerable<NetworkEndPointDescriptor> GetEndPoints(object selector = null);

		IPrincipalHandle ClientIdentity { get; set; }

		void SelectEndPoint(NetworkEndPointDescriptor ep);

		IRouterNetworkEndPoint MakeLocalEndPoint();
	}

	public interface IRoutingServiceAddress {
		string ServiceIdentifier { get; }
		SessionIdentifier TargetIdentifier { get; }
	}

	public interface IScriptConfigurationElement {
		string Key { get; }
		string CRef { get; }
		string Content { get; }
		string Class { get; }
	}

	/// <summary>
	/// Every argument and result is a string or int, with format names passed as strings;
	/// PullResponse's format is the only optional argument.
	/// </summary>
	public interface IScriptHost {
		string Configuration(string arg);

		int PostRequest(string text, string format);

		string PullResponse(int index, string format = null);

		void LogMessage(string message);

		int InvokeConsole(string text, string format);

		string GetTextContent(string locator);

		void SetReady(string what);
	}

	/// <summary>
	/// Commit and WaitCommit pair with IsCommited and the Commited event; Enqueue adds a stream
	/// buffer and returns a long.
	/// </summary>
	public interface ISectionContainer {
		bool IsCommited { get; }
		StreamLocator Locator { get; }
		long Length { get; }

		event EventHandler Commited;

		void Commit();

		void WaitCommit();

		long Enqueue(Stream buffer);
	}

	/// <summary>
	/// CanCreate is the check that goes with Create, and SetAccessControl grants unless another
	/// AccessControlAction is passed.
	/// </summary>
	public interface ISecurityHandle : IHandleObject, IObjectWithURI, global::Security.Interfaces.ISecurityStreamProtectionFactory, IObjectWithState, IObjectWithOwner {
		bool CanCreate { get; }
		bool IsReady { get; }

		void Create();

		QUASADEX.Commands.Security.Results.AccessControlChangeResult SetAccessControl(AccessControlSpecifier permissions, AccessControlAction action = AccessControlAction.Grant);
	}

	public interface IServerHandle : IHandleObject, IServiceProvider {
		object SessionManager { get; }
		string Location { get; }
		NetworkEndPointDescriptor EndPoint { get; }
		string NetworkAddress { get; }
		object Server { get; }

		void Start();

		void Stop();

		QUASADEX.Commands.Server.Results.ServerSessionStatusCollection QuerySessionStatus();
	}

	public interface IServerHandleMonitoring {
		int CallCount { get; }
		int ConnectionCount { get; }
	}

	/// <summary>
	/// Describes a handler by path segments, a catch-all flag and input and output content type
	/// sets; GetMethodScore rates a method name. IServerHandlerMap.AddHandlerMapping and
	/// IWebHandlerMappings.PopulateHandlerMapping both take this type.
	/// </summary>
	public interface IServerHandlerHandle {
		bool CatchAll { get; }
		string[] Path { get; }
		ContentTypes.ContentTypeSet InputTypes { get; }
		object Handler { get; }
		ContentTypes.ContentTypeSet OutputTypes { get; }

		ServerHandleMethodScore GetMethodScore(string method);
	}

	public interface IServerHandlerMap {
		void AddHandlerMapping(IServerHandlerHandle shh);

		object LookupHandler(IExecutionContext ec, QUASADEX.Commands.Server.ServerLookupCommand node);
	}

	public interface IServiceBinding {
		string Name { get; }

		ServiceSpecifier Service { get; }

		IEnumerable<NetworkEndPointDescriptor> EndPoints { get; }
	}

	/// <summary>
	/// Builder: each With method returns the factory so calls chain, and Create yields the binding,
	/// as in factory.WithService(s).WithEndPoints(eps).Create().
	/// </summary>
	[ObjectFactory]
	public interface IServiceBindingFactory {
		IServiceBindingFactory WithLocation(Specifier location);

		IServiceBindingFactory WithService(ServiceSpecifier service);

		IServiceBindingFactory WithEndPoints(IEnumerable<NetworkEndPointDescriptor> endpoint);

		IServiceBinding Create();
	}

	public interface IServiceChecker {
		void TryAcquire(Action<object, Exception> callback);
	}

	public interface IServiceControlTarget {
		event EventHandler OnConsoleReady;

		string ServiceName { get; }

		/// <summary>
		/// Takes command-line style string arguments and returns an int.
		/// </summary>
		int Execute(string[] arguments);

		void Stop();
	}

	public interface IServiceCredentialObject
		: ICredentialObject, IHandleObject, global::Security.Interfaces.Authentication.IAuthenticationCredentialValidator {
		string Instance { get; }
	}

	/// <summary>
	/// All three members are keyed by the actor principal.
	/// </summary>
	public interface IServiceGrantManager {
		void UpdateGrant(global::Security.ISecurityPrincipal actor, QUASADEX.Commands.Trust.ServiceGrantInformation grant);

		/// <summary>
		/// Try pattern: the bool result says whether a grant was found, and the grant comes back
		/// through the out parameter.
		/// </summary>
		bool TryGetGrant(global::Security.ISecurityPrincipal actor, string servicename, out QUASADEX.Commands.Trust.ServiceGrantInformation grant);

		QUASADEX.Commands.Trust.ServiceGrantInformationCollection QueryGrants(global::Security.ISecurityPrincipal actor);
	}

	public interface IServicePrincipalContext {
		IPrincipalHandle ServiceIdentity { get; }
	}

	[ObjectFactory]
	public interface IServiceProgramInstance {
		void Run();
	}

	public interface ISessionAuthenticationContext {
		string SessionKey { get; }
	}

	/// <summary>
	/// Records assets by key and constructions by command against object references, then Commit.
	/// </summary>
	public interface ISessionCapture {
		void AddAsset(QUASADEX.RuntimeTypes.ObjectReference objref, string assetkey);
		void AddConstruction(QUASADEX.RuntimeTypes.ObjectReference objref, object command);
		void Commit();
	}

	public interface ISoftwarePackage {
		string Location { get; }
		string MainExecutable { get; }
		string Version { get; }
	}

	public interface IStorageHandle
		: IHandleObject, IObjectWithState, IServiceProvider, IObjectWithParameters, IObjectWithURI {
		AccessControlSpecifier AccessControl { get; set; }
		StorageLocator Locator { get; }
		global::Security.ISecurityPrincipal Actor { get; }
		byte[] StorageID { get; }

		/// <summary>
		/// Returns a bool and optionally takes a completion that receives an Exception.
		/// </summary>
		bool WaitReady(Action<Exception> completion = null);
	}

	public interface IStorageHandleInitialization {
		void ConcludeInitialization();
	}

	public interface IStorageHandlePreferences {
		bool IsSaveForPlainText { get; }
		bool IsCompressed { get; }
	}

	public interface IStorageHandleSecuritySupport {
		bool IsMultiUserSupported { get; }
	}

	/// <summary>
	/// Opens storages from several sources: a database, an adapter, a provider, unbound and cascade
	/// locators, publication records and repositories. OpenStorageOnProvider is the only opener
	/// without an execution context.
	/// </summary>
	public interface IStorageManager
		: IHandle {
		void Initialize();

		/// <summary>
		/// Try pattern: the bool result says whether a storage exists for the locator and
		/// principal, and the storage comes back through the out parameter.
		/// </summary>
		bool TryGetStorage(object locator, global::Security.ISecurityPrincipal principal, out ICubeStorage storage);

		IStorageHandle Register(IStorageHandle storage, StorageLocator locator = null);

		QUASADEX.Commands.Storage.Results.StorageStatusCollection GetStatusCollection(IExecutionContext ec);

		ICubeStorage OpenContingent(IExecutionContext ec, IReadOnlyPublicationRecord pr, global::Security.ISecurityPrincipal actor);

		IStorageHandle OpenTemporaryStorage(IExecutionContext ec, QUASADEX.Commands.Storage.StorageOpenTemporaryCommand node);

		/// <summary>
		/// The local identity defaults to null and enablemedia to true.
		/// </summary>
		ICubeStorage OpenStorageOnDatabase(IExecutionContext ec, IDatabaseHandle db, global::Security.ISecurityPrincipal localidentity = null, bool enablemedia = true);

		ICubeStorage OpenStorageOnAdapter(IExecutionContext ec, ICubeNetworkAdapter adapter, global::Security.ISecurityPrincipal actor);

		ICubeStorage OpenStorageOnProvider(Cube.Interface.IProvider provider);

		ICubeStorage OpenUnboundStorage(IExecutionContext ec, QUASADEX.Commands.Storage.Locators.UnboundStorageLocator locator, IPrincipalHandle localidentity);

		ICubeStorage OpenCascade(IExecutionContext ec, QUASADEX.Commands.Storage.Locators.CascadeStorageLocator locator);

		IRepositoryStorageHandle OpenRepository(IExecutionContext ec, object argument);

		void ScheduleStreamIO(QUASADEX.Interfaces.Storage.StreamIOSchedulingParameters argument);
	}

	public interface IStorageNamespace
		: IServiceProvider {
		IPrincipalHandle Actor { get; }
		IStorageHandle Storage { get; }
	}

	public interface IStorageStreamEncryptionContext {
		object GetKey();
	}

	/// <summary>
	/// CreateWriter and CreateReader each have one overload with an IStorageContext and one
	/// without. Plain writers are sized by filesize up front, while CreateRepositoryWriter takes no
	/// size. SectionManager is settable.
	/// </summary>
	[ObjectFactory]
	public interface IStorageStreamFactory
		: IServiceProvider {
		IStorageStreamSectionManager SectionManager { get; set; }
		IStorageHandle Storage { get; }

		Stream CreateWriter(long filesize);

		Stream CreateWriter(IStorageContext sc, long filesize);

		Stream CreateRepositoryWriter(IStorageContext sc);

		Stream CreateReader(QUASADEX.Commands.StreamLocator locator);

		Stream CreateReader(IStorageContext sc, QUASADEX.Commands.StreamLocator locator);
	}

	[ObjectFactory]
	public interface IStorageStreamSectionManager {
		IStorageHandle Storage { get; }
		RetentionParameters Retention { get; }

		ISectionContainer Commit();

		/// <summary>
		/// Returns the section container and reports the start and length through out parameters.
		/// </summary>
		ISectionContainer EnqueueSection(Stream buffer, out long start, out long length);
	}

	public interface IStorageWithPolicies {
		IEnumerable<byte[]> PolicyKeys { get; }
	}

	/// <summary>
	/// Cache entry with freeze, pin and load operations. Freeze and Pin take a requestor object,
	/// FrozenBy and PinnedBy expose requestors, and PinCount a count. UnPin and UnCache return
	/// bool.
	/// </summary>
	public interface IStreamCacheStream
		: Common.IMultiplexStreamSource, IDisposable {
		bool IsFrozen { get; }
		object FrozenBy { get; }
		byte[] Digest { get; }
		string URI { get; }
		object CacheState { get; }
		DateTime LastUsed { get; }
		long FrozenLength { get; }
		bool IsActive { get; }
		int NumberOfReaders { get; }
		int PinCount { get; }
		object[] PinnedBy { get; }

		IStreamCacheStream Freeze(object requestor = null);

		/// <summary>
		/// The content key is optional and forcevalidate defaults to false.
		/// </summary>
		void Load(Stream source, byte[] contentkey = null, bool forcevalidate = false);

		void SetFailed(Exception error);

		bool IsReadyWait(Action completion);

		bool Pin(object requestor);

		bool UnPin(object requestor);

		bool UnCache();

		void UnLoad();
	}

	[ObjectFactory]
	public interface ISuctionUtility {
		void Run(IEnumerable<string> parameters);
	}

	public interface ISupportAssetQuery {
		bool Match(object argument, object requestor);
	}

	[ObjectFactory]
	public interface ITargetSession {
		IExecutionTarget Target { get; }

		object QueryHandler(QUASADEX.Commands.Server.TargetRequestDescriptor desc);

		void Terminate();
	}

	[ObjectFactory]
	public interface ITargetSessionInstaller
		: IHandle {
		/// <summary>
		/// Takes an IServiceProvider session and returns an ITargetSession, whose Target,
		/// QueryHandler and Terminate are used afterwards.
		/// </summary>
		ITargetSession AcquireTarget(IServiceProvider session);
	}

	public interface ITaskControlled {
		void Start(Action<object> completion);
	}

	/// <summary>
	/// NextRun is nullable, so a scheduler object can have no next run; Error, StateChanged and
	/// Cancel cover failure, change notification and cancellation.
	/// </summary>
	public interface ITaskSchedulerObject
		: IHandleObjectWithLabel, IObjectWithState {
		Exception Error { get; }
		DateTime? NextRun { get; }
		ITaskControlled Task { get; }

		event EventHandler StateChanged;

		void Cancel();
	}

	[ObjectFactory]
	public interface ITemporaryDirectoryManager {
		INamespaceHandle CreateTemporaryDirectory(object kind = null);
	}

	/// <summary>
	/// Qualify returns a ResolutionStatement for a subject and intent. Other collections are
	/// reached through Cascade, added with AddCascade and tested with IsCascaded. WithGroup returns
	/// a collection so it chains, and Add takes an untyped statement and returns bool.
	/// </summary>
	[ObjectFactory]
	public interface ITrustCollection {
		string URI { get; }
		IEnumerable<ITrustCollection> Cascade { get; }
		TrustStatement Summary { get; }
		TrustCollectionGroup Group { get; }

		event TrustCollectionEventHandler QualifyIntercept;
		event TrustCollectionEventHandler EvidenceRequired;

		ITrustCollection WithGroup(TrustCollectionGroup group);

		bool Add(object s);

		QUASADEX.Trust.ResolutionStatement Qualify(object subject, object intent, ITrustQualificationContext context = null);

		bool IsCascaded(ITrustCollection c);

		bool AddCascade(ITrustCollection c);

		IEnumerable<TrustStatement> InquireSubjectKey(Subject subject);

		string ToDebugString();
	}

	public interface ITrustCollectionModify {
		SubjectPermission CreatePermission(Subject subject, object intent, TrustStatement statement);

		TrustStatement GetQualifiedNamePermissions(string qname, Type typeintent);

		void InvalidatePermission(SubjectPermission removed);
	}

	public interface ITrustIntentValidator {
		ResolutionStatement Validate(ITrustCollection tc, Subject subject, object intent);
	}

	/// <summary>
	/// Optionally passed to ITrustCollection.Qualify; exposes a nesting depth and a per-collection
	/// answer to whether to cascade into it.
	/// </summary>
	public interface ITrustQualificationContext {
		int NestingDepth { get; }

		bool ShouldCascadeInto(ITrustCollection collection, object subject, object intent);
	}

	public interface IUrlContainer
		: IObjectWithURI {
		UrlCollectionResult GetCollectionResult();
	}

	public interface IUrlHandler {
		object ResolveURI(IUrlResolutionContext urc);
	}

	public interface IUrlManager {
		/// <summary>
		/// Handlers are registered per prefix string, and ResolveURI takes an optional visual
		/// constraint that defaults to null.
		/// </summary>
		void RegisterHandler(string prefix, IUrlHandler handler);

		object ResolveURI(IExecutionContext ec, string prefix, VisualConstraint vc = null);
	}

	/// <summary>
	/// Exposes the URI with its parts before and after, and CreatedNested takes a count of parts to
	/// skip.
	/// </summary>
	public interface IUrlResolutionContext {
		IExecutionContext EC { get; }
		IUrlManager Manager { get; }
		string URI { get; }
		IEnumerable<string> PartsBefore { get; }
		IEnumerable<string> PartsAfter { get; }
		VisualConstraint Constraint { get; set; }

		IUrlResolutionContext CreatedNested(int skipparts);
	}

	public interface IVolumeObject
		: IHandleObject {
		long Length { get; }

		/// <summary>
		/// Mount takes a create flag; OpenWriter takes optional untyped options.
		/// </summary>
		void Mount(bool create);

		Stream OpenReader();

		Stream OpenWriter(object options = null);

		QUASADEX.Commands.Storage.Volumes.VolumeStatusResult GetStatus();
	}

	public interface IWebAuthenticationManager {
		bool CheckSession(object context, IWebBrowserSession session);
	}

	/// <summary>
	/// OpenRead returns a stream for a Uri and UploadValues sends a NameValueCollection, returning
	/// raw bytes; Timeout is a settable double.
	/// </summary>
	public interface IWebClient {
		string ResponseContentType { get; }
		double Timeout { get; set; }
		string UserAgent { get; set; }

		Stream OpenRead(Uri uri);

		byte[] UploadValues(Uri address, System.Collections.Specialized.NameValueCollection data);
	}

	public interface IWebClientAuthentication {
		IAuthenticationContext2 Authentication { get; }

		IAuthenticationContext2 Execute();
	}

	/// <summary>
	/// Wraps a System.Net CookieContainer and refers back to its manager.
	/// </summary>
	[ObjectFactory]
	public interface IWebCookieCollection
		: ICredentialCollection {
		CookieContainer Container { get; }
		IWebCookieManager Manager { get; }
	}

	public interface IWebCookieManager {
		/// <summary>
		/// Returns the collection wrapper, not a CookieContainer directly; Synchronize runs an
		/// action with a context object.
		/// </summary>
		IWebCookieCollection GetCookieContainer();
		void Synchronize(object context, Action action);
	}

	public interface IWebHandlerMappings {
		void PopulateHandlerMapping(IServerHandlerHandle shh);
	}

	[ObjectFactory]
	public interface IWorkspaceActionCommandFactory {
		/// <summary>
		/// Both methods take a URI and return an ActionCommandDescriptor.
		/// </summary>
		ActionCommandDescriptor CreateNamespaceDirectoryUploadActionLink(string uri);

		ActionCommandDescriptor CreateNamespaceDirectoryCreateActionLink(string uri);
	}

	public interface IWorkspaceContentConverter {
		object ConvertToWorkspaceResult(object argument);
	}

	public interface IWorkspaceElement
		: IObjectWithState {
		string Identifier { get; }
		object Value { get; }

		void SatisfyAcquire(Action<object, Exception> completion);
	}

	public interface IWorkspaceElementInstaller {
		string DefaultIdentifier { get; }

		/// <summary>
		/// Install returns a WorkspaceElementResult for a target, and Available hands a value to
		/// that target.
		/// </summary>
		WorkspaceElementResult Install(IExecutionTarget et);

		void Available(IExecutionTarget et, object value);
	}

	public interface IWorkspaceItem
		: IObjectWithURI {
		object Header { get; }
	}

	public interface IWorkspaceItemActions
		: IWorkspaceItem {
		IEnumerable<ActionCommandDescriptor> GetActions(WorkspaceActionQuery query);
	}

	public interface IWorkspaceItemContainer {
		/// <summary>
		/// Child items, additional elements and a flag for selectable items describe a container's
		/// contents.
		/// </summary>
		IEnumerable<IWorkspaceItem> ChildItems { get; }
		IEnumerable<object> AdditionalElements { get; }
		bool HasSelectableItems { get; }
	}

	public interface IWorkspaceItemContent {
		object GetContent(VisualConstraint vc);
	}
}
