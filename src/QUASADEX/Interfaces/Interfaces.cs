/*
 * Declares the contracts through which objects in this namespace reach each other; no member has a
 * body, so all behaviour lives in the implementing classes. Many are single-capability interfaces,
 * such as existence, owner, URI, display name and storage binding, that larger contracts combine
 * by inheritance. IHandle joins reference counting and an execution target with a long ID, and
 * IHandleObject adds a stereotype and dependency tracking. The namespace, mail, package,
 * key-store, password and media interfaces build on these. Some contracts take another's product,
 * such as the ILockHandle from ILockManager.Acquire passed to IModifiedStreamManager.Write.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Common;
using Common.Logging;
using Common.Tokens;
using QUASADEX.Commands;
using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Catalog.Results;
using QUASADEX.Commands.Server;
using QUASADEX.Commands.Mail;
using QUASADEX.Commands.Namespace;
using QUASADEX.Commands.Namespace.Parameters;
using QUASADEX.Commands.Content;
using QUASADEX.Commands.Content.Specifiers;
using QUASADEX.Commands.Publication.Elements;
using QUASADEX.Commands.Deployment;
using QUASADEX.Commands.Session;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Identity.Elements;
using QUASADEX.Trust;
using QUASADEX.Commands.Security;
using QUASADEX.Commands.Cube.Results;
using QUASADEX.Commands.Mail.Results;
using QUASADEX.Commands.Namespace.Results;
using QUASADEX.Commands.Network.Parameters;
using QUASADEX.Commands.Network.Results;
using QUASADEX.Commands.Security.Results;
using QUASADEX.Commands.Storage.Parameters;
using QUASADEX.Commands.Storage.Results;
using QUASADEX.Commands.Logging.Parameters;
using QUASADEX.Commands.Logging.Performance;
using QUASADEX.Language.Syntax;
using QUASADEX.StereoTypes;
using Cube.Interface;
using Cube.Interface.Network;
using Cube.Interface.Database;
using Communication.Interfaces;
using Cube;
using Cube.Database.Media;
using Serialization.MIME;
using Security;
using Security.Interfaces;
using Security.Interfaces.Authentication;
using Security.Interfaces.Passwords;
using Security.Interfaces.Protection;
using DORLERIA;
using DORLERIA.Interfaces;

namespace QUASADEX.Interfaces
{
	#region IObjectExistence

	public interface IObjectExistence
	{
		bool Exists { get; }
	}



	#endregion
	#region IObjectConditions


	public interface IObjectConditions
	{
		/// <summary>
		/// The condition is a plain object, so each implementer defines which condition kinds it
		/// accepts and what an unknown one yields. INamespaceHandle and IExecutionTargetConditions
		/// declare the same signature without inheriting this interface, so a handle seen only as
		/// INamespaceHandle is not an IObjectConditions by that alone.
		/// </summary>
		bool SatisfiesCondition(object condition);
	}



	#endregion
	#region IObjectWithStereoType


	public interface IObjectWithStereoType
	{
		/// <summary>
		/// IHandleObject inherits this, so every handle object reports a StereoType through
		/// GetKind.
		/// </summary>
		StereoType GetKind();
	}



	#endregion
	#region IObjectWithOwner



	public interface IObjectWithOwner
	{
		/// <summary>
		/// The owner here is an IPrincipalHandle, while INetworkIdentity.Owner is an
		/// ISecurityPrincipal, so the two owner properties are different types.
		/// </summary>
		IPrincipalHandle Owner { get; }
	}



	#endregion
	#region IObjectWithParameters


	public interface IObjectWithParameters
	{
		/// <summary>
		/// Takes one untyped argument and returns nothing, so an implementer can only reject an
		/// argument by throwing or ignoring it.
		/// </summary>
		void SetParameters(object argument);
	}



	#endregion
	#region IObjectWithDebugInfo


	public interface IObjectWithDebugInfo
	{
		string ToDebugString();
	}



	#endregion
	#region IObjectWithAnchor


	public interface IObjectWithAnchor
	{
		/// <summary>
		/// Exposed as a raw byte array; INamespaceChangeStoreHandle declares its own byte[] Anchor
		/// without inheriting this interface.
		/// </summary>
		byte[] Anchor { get; }
	}



	#endregion
	#region IObjectWithPolicies


	public interface IObjectWithPolicies
	{
		/// <summary>
		/// Each key is a byte array, the same shape INamespaceManager.LookupPolicy takes, so these
		/// keys can be passed to it directly.
		/// </summary>
		IEnumerable<byte[]> PolicyKeys { get; }
	}



	#endregion
	#region IRestoreTable


	/// <summary>
	/// A table of T values addressed by an unsigned 32-bit index. Add takes no index and returns
	/// nothing, while Update, Clear, Get and TryGet all name an index. TryGet follows the .NET Try
	/// pattern of a bool result plus an out value.
	/// </summary>
	public interface IRestoreTable<T>
	{
		uint Current { get; }
		/// <summary>
		/// The optional argument defaults to null and is passed along with the value; Update takes
		/// the same optional argument.
		/// </summary>
		void Add(T value, object argument = null);
		void Update(uint index, T value, object argument=null);
		void Clear(uint index);
		T Get(uint index);
		bool TryGet(uint index, out T result);
		/// <summary>
		/// An object to lock on, in the manner of ICollection.SyncRoot, for callers who need
		/// several calls, such as TryGet then Update, to act as one step.
		/// </summary>
		object SyncRoot { get; }
	}


	#endregion
	#region IObjectWithExecutionTarget


	public interface IObjectWithExecutionTarget
	{
		/// <summary>
		/// IHandle inherits this, so every handle exposes an execution target.
		/// </summary>
		IExecutionTarget Target { get; }
	}



	#endregion
	#region IObjectWithState


	public interface IObjectWithState
	{
		/// <summary>
		/// Returns the same ObjectState type as IMailMessageHandle.WaitForDelivery and
		/// IParticipant.State.
		/// </summary>
		ObjectState GetObjectState( );
	}



	#endregion
	#region IObjectWithManifest


	public interface IObjectWithManifest
	{
		/// <summary>
		/// IPackageObject declares a Manifest of the same type without inheriting this interface.
		/// </summary>
		IReadOnlyPublicationRecord Manifest { get; }
	}



	#endregion
	#region IObjectWithAssignedName



	public interface IObjectWithAssignedName
	{
		/// <summary>
		/// Unlike DisplayName on IObjectWithDisplayName, this name has a property setter.
		/// </summary>
		string AssignedName { get; set; }
	}

	

	#endregion
	#region IObjectWithDatabase


	public interface IObjectWithDatabase
	{
		IDatabaseHandle GetDatabase( );
	}



	#endregion
	#region IObjectWithDisplayName



	public interface IObjectWithDisplayName
	{
		/// <summary>
		/// Read-only as a property; the name is changed only through SetDisplayName.
		/// </summary>
		string DisplayName { get; }

		void SetDisplayName(string newname);
	}



	#endregion
	#region IObjectWithURI


	public interface IObjectWithURI
	{
		/// <summary>
		/// A plain string, not System.Uri; INamespaceManager.LookupHandle takes System.Uri, so
		/// callers moving between the two must convert.
		/// </summary>
		string URI { get; }
	}



	#endregion
	#region IObjectWithPrincipal


	public interface IObjectWithPrincipal
	{
		/// <summary>
		/// An ISecurityPrincipal, not the IPrincipalHandle that IObjectWithOwner and IParticipant
		/// use.
		/// </summary>
		ISecurityPrincipal Identity { get; }
	}


	#endregion
	#region IObjectWithNamespace


	public interface IObjectWithNamespace
	{
		/// <summary>
		/// Requires an execution context, so a caller must have one at hand to reach the namespace.
		/// </summary>
		INamespaceHandle GetNamespace(IExecutionContext ec);
	}


	#endregion
	#region IObjectWithSecurity



	public interface IObjectWithSecurity
	{
		object Security { get; }
	}



	#endregion
	#region IObjectWithStorageBinding


	public interface IObjectWithStorageBinding
	{
		/// <summary>
		/// HasStorage lets a caller test for a binding before calling GetStorage.
		/// </summary>
		bool HasStorage { get; }

		IStorageHandle GetStorage();
	}



	#endregion
	#region IObjectWithCertificates


	public interface IObjectWithCertificates
	{
		IEnumerable<object> GetObjectCertificates( );
	}



	#endregion
	#region IObjectWithTrustCollection



	public interface IObjectWithTrustCollection
	{
		/// <summary>
		/// IIdentityManager declares a Trust property of the same type without inheriting this
		/// interface.
		/// </summary>
		ITrustCollection Trust { get; }
	}



	#endregion
	#region IObjectWithProtection


	public interface IObjectWithProtection
	{
		object GetActingSecurityPrincipal( );
		object GetProtection( );
	}


	#endregion
	#region IObjectWithDomainPermissions


	public interface IObjectWithDomainPermissions
	{
		/// <summary>
		/// Grant and Revoke take the same domain, intent and subject values; GetStatus reports one
		/// domain as a sequence of GrantResult.
		/// </summary>
		void Grant(IExecutionContext ec, string domain, Intent intent, object subject);
		void Revoke(IExecutionContext ec, string domain, Intent intent, object subject);
		IEnumerable<GrantResult> GetStatus(IExecutionContext ec, string domain);
	}



	#endregion
	#region IKeywordParser



	[ObjectFactory]
	public interface IKeywordParser
	{
		/// <summary>
		/// Accepts either an already tokenized Token or raw text and yields an IQualifier, the type
		/// IIdentityManager.Query consumes.
		/// </summary>
		IQualifier Parse(Token argument);
		IQualifier Parse(string argument);
	}



	#endregion
	#region IKeywordIndexObject


	public interface IKeywordIndexObject
	{
		/// <summary>
		/// Because the parameter is params, a call with no arguments passes an empty array, not
		/// null.
		/// </summary>
		IEnumerable<CatalogResultItem> Search(params object[] arguments);
	}



	#endregion
	#region IKnowImAnAsset


	public interface IKnowImAnAsset
	{
		void BecomeAnAsset(IExecutionTarget target, IAssetIdentifier id, int sequence);
		void NoLongerAnAsset(IExecutionTarget target, IAssetIdentifier id, long sequence);
	}



	#endregion
	#region IHandleShutdown

	/// <summary>
	/// Backed by int with Preemptive at -1, Default at 0 and Deferred at 1, so an ascending sort on
	/// the numeric value puts preemptive handlers first and deferred ones last.
	/// </summary>
	public enum HandleShutdownPriority : int
	{
		Preemptive = -1,
		Default = 0,
		Deferred = 1
	}

	/// <summary>
	/// Extends IHandle, so a shutdown participant is also a reference-counted handle with an ID and
	/// a target; Shutdown reports its outcome as a bool.
	/// </summary>
	public interface IHandleShutdown : IHandle
	{
		HandleShutdownPriority ShutdownPriority { get; }

		bool Shutdown( );
	}
	#endregion
	#region IHandleStartup

	public interface IHandleStartup : IHandle
	{
		void StartupCompleted( );
	}
	#endregion
	#region IJournalWriter
	/// <summary>
	/// IJournalizable.WriteTo receives this writer, so a journalizable object emits itself through
	/// Start, Write and End calls instead of returning data.
	/// </summary>
	public interface IJournalWriter
	{
		void Start(string element);
		void Write(string element, object argument);
		void End();
	}
	#endregion
	#region IJournalizable

	public interface IJournalizable
	{
		void WriteTo(IJournalWriter writer);
	}
	#endregion
	#region ILogReceiver



	public interface ILogReceiver
	{
		/// <summary>
		/// Takes a whole sequence of ILogMessage, so a sender can deliver many messages in one
		/// call.
		/// </summary>
		void				Submit(IEnumerable< ILogMessage > logs);
	}



	#endregion
	#region ILogHandleOnTarget


	public interface ILogHandleOnTarget
	{
		IExecutionTarget Remote { get; }
	}



	#endregion
	#region ILocalAuthorityHandle

	/// <summary>
	/// Both CreateSession parameters default to null, so it can be called with no arguments; as a
	/// System.IServiceProvider it also offers further services through GetService.
	/// </summary>
	public interface ILocalAuthorityHandle : IAuthorityHandle, System.IServiceProvider

	{
		ISecurityProtocolTerminal CreateSession(ISecurityPrincipal caller=null,AuthoritySessionOptions options=null);
	}



	#endregion
	#region IKeyStoreContainerHandle


	public interface IKeyStoreContainerHandle : IHandleObject, IServiceProvider
	{
		IKeyStoreHandle OpenStore(string name);
	}



	#endregion
	#region IKeyStoreHandle
	[ObjectFactory]
	public interface IKeyStoreHandle : IHandle, IServiceProvider, IObjectWithURI
	{
		KeyStoreLocator Locator { get; }

		Type Implementation { get; }

		/// <summary>
		/// Returns a complete array, not a lazy sequence, so each call yields the whole certificate
		/// set at once.
		/// </summary>
		ICertificate[] GetCertificates( );
	}



	#endregion
	#region IKeyStoreAuthentication


	public interface IKeyStoreAuthentication
	{
		/// <summary>
		/// The subscriber name defaults to null, so an anonymous protocol can be created without
		/// naming one.
		/// </summary>
		ISecurityProtocolTerminal	CreateAnonymousProtocol(string subscribername=null);
	}



	#endregion
	#region IKeyStoreCertificateLookup



	public interface IKeyStoreCertificateLookup
	{
		ICertificate GetCertificateForName(IExecutionContext ec, IdentityLocator locator);
	}



	#endregion
	#region IIdentityReference


	/// <summary>
	/// Certificate is typed as object, so callers must cast it; IPermissionSet.CheckAccess and
	/// Grant consume this interface.
	/// </summary>
	public interface IIdentityReference
	{
		string QualifiedName { get; }
		string Realm { get; }
		object	Certificate { get; }
		string	KeyID { get; }
	}



	#endregion
	#region IHandle


	/// <summary>
	/// Root of the handle hierarchy: most handle interfaces in this file extend it, adding a long
	/// ID to reference counting and an execution target.
	/// </summary>
	public interface IHandle : IReferenceCountedObject, IObjectWithExecutionTarget
	{
		long ID { get; }
	}



	#endregion
	#region IHandleDescriptorSource


	public interface IHandleDescriptorSource : IHandleObject
	{
		SessionHandleDescriptor GetHandleDescriptor();
	}



	#endregion
	#region IHandleObject



	/// <summary>
	/// Dependencies are added, removed and listed as plain objects, so any type can be recorded;
	/// handling of duplicates or unknown objects is left to implementers.
	/// </summary>
	public interface IHandleObject : IHandle, IObjectWithStereoType
	{
		void AddDependOn(object other);
		void RemoveDependOn(object other);
		IEnumerable<object> QueryDependencies();
	}



	#endregion
	#region IHandleObjectWithLabel



	public interface IHandleObjectWithLabel : IHandle
	{
		/// <summary>
		/// Readable and settable on any handle that implements this.
		/// </summary>
		string Label { get; set; }
	}



	#endregion
	#region IHandleWithDisplayName



	public interface IHandleWithDisplayName : IHandleObject
	{
		/// <summary>
		/// The context defaults to null, so callers without one can still ask for the name.
		/// </summary>
		string GetDisplayName(IExecutionContext ec = null);
	}



	#endregion
	#region IHandleAttachments


	public interface IHandleAttachments
	{
		IEnumerable<object> Attachments { get; }
		/// <summary>
		/// AttachObject takes options but DetachObject does not, so detaching names the object
		/// alone.
		/// </summary>
		void AttachObject(object o, HandleAttachOption options);
		void DetachObject(object o);
	}



	#endregion
	#region IHaveANumericValue


	public interface IHaveANumericValue
	{
		object BaseValue { get; }
		/// <summary>
		/// The instance is the left operand; the result is itself an IHaveANumericValue, so results
		/// can be combined again, as in a chain of additions.
		/// </summary>
		IHaveANumericValue CombineArithmetically(ArithmeticOperatorIdentifier opid, IHaveANumericValue right);
	}



	#endregion
	#region IHostedContainer



	public interface IHostedContainer
	{
		ISecurityPrincipal ServerIdentity { get; }
	}



	#endregion
	#region IHtmlContentDecorator


	public interface IHtmlContentDecorator
	{
		XmlContentSpecifier Translate(ContentSpecifier argument);
	}



	#endregion
	#region IHtmlResultComponentBindings


	public interface IHtmlResultComponentBindings
	{
		IEnumerable<string> ComponentNames { get; }
		/// <summary>
		/// Names go in as a sequence through RequireComponents and come back as a sequence through
		/// ComponentNames.
		/// </summary>
		void RequireComponents(IEnumerable<string> componentnames);
	}



	#endregion
	#region IHtmlResultWriter


	[ObjectFactory]
	public interface IHtmlResultWriter : IResultWriter, IServiceProvider
	{
		event ResultWriterBodyEventHandler OnBodyStart;

		void StartDocument();
		void EndDocument();
	}



	#endregion
	#region IHttpHandlerOptions


	public interface IHttpHandlerOptions
	{
		bool IsOptionEnabled(object option);
	}



	#endregion
	#region IHttpSessionSecurityContext


	[ObjectFactory]
	public interface IHttpSessionSecurityContext : ICallerIdentitySource
	{
		IAuthenticationContext2 Authentication { get; }
		/// <summary>
		/// Protection has a setter, unlike Authentication and IsReady, so the key stream factory
		/// can be replaced after creation.
		/// </summary>
		IKeyStreamFactory Protection { get; set; }
		bool IsReady { get; }
	}



	#endregion
	#region IMediaContainer


	public interface IMediaContainer
	{
		string URI { get; }
	}



	#endregion
	#region IMediaStorageStreamExists


	public interface IMediaStorageStreamExists
	{
		/// <summary>
		/// Takes a raw byte array and returns a sequence, which can hold zero or more locators.
		/// </summary>
		IEnumerable<MediaStreamLocator> QueryStreamLocators(byte[] d);
	}



	#endregion
	#region IMediaSegmentHandle


	/// <summary>
	/// IMediaStorageManager registers and unregisters handles of this type; this interface adds
	/// open, writable, length, close, validation and freeze members to the reader and writer of
	/// IMediaSegmentIO.
	/// </summary>
	public interface IMediaSegmentHandle : IMediaSegmentIO
	{
		bool IsOpen { get; }
		bool IsWritable { get; }
		long TotalLength { get; }
		MediaLocator MediaLocator { get; }
		void ManagerCloseRequest( );
		void Close();
		MediaSegmentValidationResult Validate(object options);
		bool ShouldFreeze();
		bool Freeze();
	}



	#endregion
	#region IMediaSegmentIO



	public interface IMediaSegmentIO
	{
		/// <summary>
		/// A read is bounded by an offset and a length, both long, so segments larger than 2 GB can
		/// be addressed.
		/// </summary>
		Stream GetReader(long offset, long length);
		/// <summary>
		/// The length is optional and is -1 when omitted; the deduplicant is untyped, like the one
		/// IMediaSegmentWriteCallback.WriteStream receives.
		/// </summary>
		Stream GetWriter(object deduplicant, long length = -1);
	}



	public interface IMediaSegmentWriteCallback
	{
		int LMID { get; }
		/// <summary>
		/// Receives the deduplicant, a byte array and a stream together and reports the outcome as
		/// a MediaWriteResult.
		/// </summary>
		MediaWriteResult WriteStream(object deduplicant, byte[] d, Stream s);
	}



	#endregion
	#region IMediaStorageManager



	public interface IMediaStorageManager : IHandleObject
	{
		/// <summary>
		/// A handle is registered with an untyped state object but unregistered by the handle
		/// alone, so the handle itself is what identifies a registration.
		/// </summary>
		void RegisterMedia(IMediaSegmentHandle handle, object state);
		void UnregisterMedia(IMediaSegmentHandle handle);
		CubeMediaSummaryCollection GetSummary();
	}



	#endregion
	#region IMailMessageParser



	public interface IMailMessageParser
	{
		IMimeContext Parse(Stream stream);
	}



	#endregion
	#region IMailMessageHandle


	/// <summary>
	/// Combines handle, MIME message, namespace, state, URI and attachment contracts into one mail
	/// message handle.
	/// </summary>
	public interface IMailMessageHandle : IHandle, IMailMessage, IObjectWithNamespace, IObjectWithState, IObjectWithURI, IHandleAttachments
	{
		IMailBoxHandle			MailBox { get; }
		string					MessageKey { get; }
		IEnumerable<MailRecipientSpecifier>	Recipients { get; }
		IEnumerable<MailRecipientSpecifier>	Senders { get; }
		IMailRouter				Router { get; }
		Exception				TransmissionError { get; }
		string					DebugState { get; }
		Type					Format { get; }
		/// <summary>
		/// Each With method returns an IMailMessageHandle, so calls can be chained; the signature
		/// does not say whether the same instance comes back.
		/// </summary>
		IMailMessageHandle		WithParameters(MailMessageCreateParameters parameters);
		IMailMessageHandle		WithRouter(IMailRouter router);
		IMailMessageHandle		WithMailBox(IMailBoxHandle mailbox);
		IMailMessageHandle		WithOriginalContentKey(byte[] contentkey);
		INamespaceHandle		ContentNamespace { get; }
		MailMessageAttachmentCollection		MailAttachments { get; }
		void					Parse(IExecutionContext ec, IEnumerable<object> arguments );
		/// <summary>
		/// The destination storage and the additional elements are optional and default to null.
		/// </summary>
		IReadOnlyPublicationRecord Publish(IExecutionContext ec, IStorageHandle destination=null, IEnumerable<object> additionalelements=null);
		ContentSpecifier		GetBody( object format = null );
		/// <summary>
		/// The timeout is a double and the state reached is returned; the unit of the timeout is
		/// not fixed by the signature.
		/// </summary>
		ObjectState				WaitForDelivery(double timeout);
		void					AssociateEntry(object entry);
	}



	#endregion
	#region IMailBoxHandle

	public interface IMailBoxHandle :
		IMailBoxSession, IServiceProvider, IObjectWithNamespace, IObjectWithState, IObjectWithURI, IUrlHandler, IHandle
	{
		ICubeStorage	Catalog { get; }
		/// <summary>
		/// Same type as IObjectWithOwner.Owner, though this interface does not inherit
		/// IObjectWithOwner.
		/// </summary>
		IPrincipalHandle	Owner { get; }
	}



	#endregion
	#region IMailFolderObject


	public interface IMailFolderObject : IWorkspaceItem, IObjectWithURI
	{
		string			FolderName { get; }
		IMailBoxHandle	MailBox { get; }
	}



	#endregion
	#region IMailServerLogSink
	public interface IMailServerLogSink
	{
		ILogHandle LogSink { get; set; }
	}



	#endregion
	#region IMailServerBinding

	public interface IMailServerBinding
	{
		void SetLocation(IExecutionContext ec, object	argument);
	}



	#endregion
	#region IMailServerIdentity
	public interface IMailServerIdentity
	{
		ISecurityPrincipal ServerIdentity { get; set; }
	}
 


	#endregion
	#region IMacroObject


	/// <summary>
	/// A macro keeps its parsed Body, its ParameterList and its text Source; through IObjectInvoke
	/// it is run by calling the delegate that Prepare returns.
	/// </summary>
	public interface IMacroObject : IHandleObject, IObjectInvoke, IAssetPersistable
	{
		CommandSequence Body { get; }
		ParameterListSyntax ParameterList { get; }
		TextContentSpecifier Source { get; }
	}



	#endregion
	#region IIdentityManager

	public interface IIdentityManager : IHandleObject, ITrustContainer, IServiceProvider
	{
		IEnumerable<IPrincipalHandle>		Keys { get; }
		ITrustCollection					Trust { get; }
		IGroupHandle GetBuiltInGroup(string name);
		IGroupHandle OpenGroup(string key, Func< IGroupHandle > factory);
		/// <summary>
		/// maxcount defaults to 1, so a call that omits it asks for at most one principal.
		/// </summary>
		IEnumerable<IPrincipalHandle> Query(IQualifier qualifier, int maxcount = 1);
		/// <summary>
		/// A call to Query with no arguments binds to this overload, since the other needs a
		/// qualifier; the filter is then null.
		/// </summary>
		IEnumerable<IPrincipalHandle> Query(Func< IPrincipalHandle, bool > filter=null);
		IPrincipalHandle			Register(IPrincipalHandle handle, bool wait);
		/// <summary>
		/// The second Register overload builds a principal from a key store and certificate instead
		/// of taking a ready handle.
		/// </summary>
		IPrincipalHandle			Register(IExecutionContext ec, IKeyStoreHandle store, ICertificate cert);
		void						SetDefaultIdentity(IPrincipalHandle identity);
		ICollectionPrincipalFactory GetRemotePrincipalFactory();
	}



	#endregion
	#region IGroupHandleMembers


	public interface IGroupHandleMembers
	{
		void					AddMembers(IEnumerable< GroupMemberDescriptor > members);
		GroupMemberCollection	GetMembers(object argument = null);
		void					Refresh();
	}



	#endregion
	#region IGroupHandleWithName


	public interface IGroupHandleWithName
	{
		string GroupName { get; }
	}



	#endregion
	#region IGroupHandle


	public interface IGroupHandle : IHandle
	{
		IEnumerable< IPrincipalHandle > Members { get; }

		/// <summary>
		/// rolenames is params, so members can be added, removed or tested with no role names at
		/// all.
		/// </summary>
		void AddMember(IPrincipalHandle member, params string[] rolenames);
		void RemoveMember(IPrincipalHandle member, params string[] rolenames);
		/// <summary>
		/// The candidate is an object, not an IPrincipalHandle, so which argument kinds are
		/// accepted is up to implementers.
		/// </summary>
		bool IsMember(object argument, params string[] rolenames);
	}



	#endregion
	#region IFileStoreNamespace


	[ObjectFactory]
	public interface IFileStoreNamespace : INamespaceIO
	{
		IChangeSetStoreWithStorage Store { get; }
	}



	#endregion
	#region IExtensionManager

	public interface IExtensionManagerHandle
	{
		string Name { get; }
	}

	public interface IExtensionManager
	{
		/// <summary>
		/// Adjoin and End take the IExtensionManagerHandle that BeginExtensionAssembly returns, so
		/// one handle groups the assemblies adjoined between the two calls.
		/// </summary>
		IExtensionManagerHandle		BeginExtensionAssembly();
		void						AdjoinExtension(IExtensionManagerHandle handle, System.Reflection.Assembly assembly);
		void						EndExtension(IExtensionManagerHandle handle);
		System.Reflection.Assembly[]GetAssemblies();
	}



	#endregion
	#region IExpirationValidator


	[ObjectFactory]
	public interface IExpirationValidator
	{
		/// <summary>
		/// kind defaults to null, so the expiration can be asked for without naming a kind.
		/// </summary>
		DateTime GetExpirationTime(IExecutionContext ec, object argument, string kind=null);
	}



	#endregion
	#region IExecutionTargetWithClient



	public interface IExecutionTargetWithClient : IExecutionTarget
	{
		void SetClientIdentity(object argument);
		SessionIdentifier NetworkSessionIdentifier { get; }
		object NetworkSession { get; }
	}



	#endregion
	#region IExecutionTargetWithIdentification



	[ObjectFactory]
	public interface IExecutionTargetWithIdentification : IExecutionTarget
	{
		void SetIdentity(object principal, string keylabel);
	}



	#endregion
	#region IExecutionTargetHandles


	public interface IExecutionTargetHandles : IExecutionTarget
	{
		/// <summary>
		/// GetHandle maps an object to a long number and GetObject maps a number back, given a
		/// context; ReleaseHandle and ReportHandleWasShutdown take the object, not the number.
		/// </summary>
		long GetHandle(object value);
		void ReleaseHandle(object value);
		object GetObject(IExecutionContext ec, long handle);
		void ReportHandleWasShutdown(object value);
		/// <summary>
		/// The interface filter defaults to null.
		/// </summary>
		object[] EnumerateHandles(IExecutionContext ec, Type iffilter = null);
	}



	#endregion
	#region IExecutionTargetHandleExport


	public interface IExecutionTargetHandleExport
	{
		/// <summary>
		/// The options default to null and the bool result reports whether the export happened.
		/// </summary>
		bool ExportHandle(IExecutionContext ec, IHandle argument, object options=null);
	}



	#endregion
	#region IExecutionTargetCommands
	
	public interface IExecutionTargetCommands : IExecutionTarget
	{
		/// <summary>
		/// A plain EventHandler carries no command data, so listeners call GetCommands again to
		/// read the new set.
		/// </summary>
		event EventHandler OnCommandsChanged;

		IEnumerable<Type> GetCommands();
	}



	#endregion
	#region IExecutionTargetSession


	public interface IExecutionTargetSession
	{
		/// <summary>
		/// global:: makes the name resolve from the root namespace instead of any nearer namespace
		/// called Security.
		/// </summary>
		global::Security.Authentication.AuthenticationSessionInfo SessionInfo { get; }
	}



	#endregion
	#region IExecutionTargetShutdown


	public interface IExecutionTargetShutdown
	{
		event EventHandler OnTerminating;
		event EventHandler OnTerminated;
	}



	#endregion
	#region IExecutionTargetStack


	public interface IExecutionTargetStack : IExecutionTarget
	{
		int NestingDepth { get; }
		IEnumerable<SessionIdentifier> NestedTargetIdentifiers { get; }
		bool TryGetNestedTarget(BinaryIdentifier id, out IExecutionTarget target);
	}



	#endregion
	#region IExecutionTargetRouting


	public interface IExecutionTargetRouting
	{
		IRouter Router { get; }
	}



	#endregion
	#region IExecutionTargetPermissions



	public interface IExecutionTargetPermissions : IObjectWithAccessControl
	{
		/// <summary>
		/// The role is given as a Type, not a name.
		/// </summary>
		bool IsCallerInRole(IExecutionContext ec, Type roletype);
	}



	#endregion
	#region IExecutionTargetTime


	public interface IExecutionTargetTime
	{
		DateTime StartTime { get; }
	}



	#endregion
	#region IExecutionTargetDiagnostics




	public interface IExecutionTargetDiagnostics
	{
		bool ShowShutdown { get; set; }
	}



	#endregion
	#region IExecutionTargetConditions


	public interface IExecutionTargetConditions
	{
		bool SatisfiesCondition(object condition);
	}



	#endregion
	#region IExecutionTargetConsoles


	public interface IExecutionTargetConsoles
	{
		object GetConsoleAdapter(object specifier=null);
		/// <summary>
		/// Both members default the specifier to null, so registering and looking up without one
		/// pass the same null specifier.
		/// </summary>
		void RegisterConsoleAdapter(object adapter, object specifier = null);
	}



	#endregion
	#region IExecutionTargetConstructive



	public interface IExecutionTargetConstructive
	{
		/// <summary>
		/// The object is named by a long ID, the same type GetHandle on IExecutionTargetHandles
		/// returns.
		/// </summary>
		void ReportAssetAssignment(IAssetIdentifier assetid, long objectid);
	}



	#endregion
	#region IExecutionTargetLogFactory

	public interface IExecutionTargetLogFactory
	{
		ILogFollower CreateLogFollower( );
	}
	#endregion
	#region IExecutionTargetFactory


	public interface IExecutionTargetFactory
	{
		/// <summary>
		/// The new target is built from a System.IServiceProvider.
		/// </summary>
		IExecutionTarget CreateTarget(System.IServiceProvider session);
	}
	#endregion
	#region ILogReadSourceFilterSupport



	public interface ILogReadSourceFilterSupport
	{
		bool IsFilterSupported(object argument);
	}
	#endregion
	#region ILogReadSource


	public interface ILogReadSource
	{
		string URI { get; }

		/// <summary>
		/// Reads are driven by a LogDatabaseReadParameters object; ILogReadSourceFilterSupport lets
		/// a caller test a filter first.
		/// </summary>
		IEnumerable< ILogMessage > Read(LogDatabaseReadParameters p);
	}
	#endregion
	#region IPerformanceDataSource


	public interface IPerformanceDataSource
	{
		IEnumerable< PerformanceReportItem > Read();
	}
	#endregion
	#region IPasswordManager


	[ObjectFactory]
	public interface IPasswordManager : IPasswordService, IServiceProvider, IHandleObject
	{
		/// <summary>
		/// StaticActivationCode and DisableActivationMessageSending are both settable.
		/// </summary>
		string StaticActivationCode { get; set; }
		bool DisableActivationMessageSending { get; set; }
		void SetPassword(string username, string password);
	}
	#endregion
	#region IPairingHandle
	public interface IPairingHandle
	{
		object GetStatus(object kind=null);
	}
	#endregion
	#region IParticipant



	public interface IParticipant
	{
		object	SourceID { get; }
		string	Address { get; }
		IPrincipalHandle	Identity { get; }
		/// <summary>
		/// Nullable, so null is a legal value for a participant.
		/// </summary>
		DateTime?	LastUpdate { get; }
		ObjectState	State { get; }
	}



	#endregion
	#region IParticipantCollection



	public interface IParticipantCollection : IEnumerable< IParticipant >
	{
		/// <summary>
		/// Lookup is keyed by an address string, the same type as IParticipant.Address; Add takes
		/// the whole participant.
		/// </summary>
		bool TryGetValue(string address, out IParticipant result);
		void Add(IParticipant participant );
	}



	#endregion
	#region IParticipantContainer


	public interface IParticipantContainer : INamespaceObjectInterface
	{
		IEnumerable< IParticipant > Participants { get; }
	}



	#endregion
	#region IPackageEntry


	public interface IPackageEntry
	{
		long ID { get; }

		IPackageObject Current { get; }
		bool IsResident { get; }
		INamespaceHandle ResidentNamespace { get; }
		/// <summary>
		/// ScheduleResident returns nothing, while MakeResident returns the namespace handle and
		/// accepts an optional callback that receives a handle and an exception.
		/// </summary>
		void ScheduleResident();
		INamespaceHandle MakeResident(Action< INamespaceHandle, Exception > callback=null);
	}
	#endregion
	#region IPackageEntrySupport


	public interface IPackageEntrySupport
	{
		void			AssociateWithEntry(IPackageEntry entry);

		IPackageEntry	GetAssociatedEntry();
	}
	#endregion
	#region IParticipantNamespace


	public interface IParticipantNamespace : INamespaceIOStatus
	{
		INamespaceChangeStoreHandle ChangeStore { get; }
	}
	#endregion
	#region IPackageObject
	public interface IPackageHeader
	{
		string			CatalogURI { get; }
		string			Name { get; }
		/// <summary>
		/// Version is System.Version, so versions compare by their numeric components, for example
		/// 1.10 after 1.9.
		/// </summary>
		Version			Version { get; }
		String			Branch { get; }
	}


	/// <summary>
	/// Extends the header, entry support and access control contracts; its own MakeResident and
	/// IsResident members have the same types as those on IPackageEntry.
	/// </summary>
	public interface IPackageObject : IHandleObject, IObjectWithAccessControl, IPackageEntrySupport, IPackageHeader
	{
		INamespaceHandle			Content { get; }
		long						EntryID { get; }
		bool						IsUpdatedAutomatically { get; }
		bool						IsCurrent { get; }
		bool						IsResident { get; }
		INamespaceHandle			Resident { get; }
		PackageIdentifierElement	Identifier { get; }
		IReadOnlyPublicationRecord	Manifest { get; }
		bool						IsLoaded { get; }
		DateTime					InsertTime { get; }
		TrustStatement				Signers { get; }
		Object						Source { get; }
		PackageReference			Reference { get; }
		String						VersionIdentifier { get; }

		/// <summary>
		/// Returns an IPackageObject with the given signers.
		/// </summary>
		IPackageObject				WithSigners(TrustStatement signers);
		/// <summary>
		/// SupportsUpdateMode lets a caller test a mode before EnableUpdateMode; both take an
		/// untyped mode.
		/// </summary>
		bool						SupportsUpdateMode(object updatemode);
		void						EnableUpdateMode(object updatemode);
		Byte[]						GetPublicationChecksum( );
		IEnumerable<PackageReference> GetReferencedPackages();
		void						Load();
		INamespaceHandle			MakeResident(Action< INamespaceHandle, Exception > callback=null);
	}



	#endregion
	#region IPackageManager


	public interface IPackageManager
	{
		IExecutionTarget	Target { get; }
		string DefaultBranch { get; }
		void CopyPackage(IPackageObject package, INamespaceHandle destination);
		IPackageObject AddPackage(IPackageObject package);
		IPackageObject InstallPackage(IPackageObject package);
		void AddPackageForPurpose(PackageReference package, StereoType purpose, int priority);
		IEnumerable<PackageReference> GetPackagesForPurpose(TypeSelector filter);
		IEnumerable<string> GetPackageNames();
		PackageResultCollection GetResultCollection(PackageSearchArgument argument=null);
		/// <summary>
		/// Returns an IPackageObject from an untyped argument; the name implies a failed lookup
		/// gives no package, but the signature has no separate success flag.
		/// </summary>
		IPackageObject TryGetPackage(IExecutionContext ec, object argument);
		bool SetDefaultBranch(IExecutionContext ec, String branch);
	}



	#endregion
	#region IPermissionSet


	[ObjectFactory]
	public interface IPermissionSet
	{
		bool CheckAccess(IIdentityReference identity, Type accesstype);
		void Grant(IIdentityReference identity, AccessRole role);
		/// <summary>
		/// Update takes a replace flag and an AccessControlSpecifier, as
		/// IObjectWithAccessControl.SetAccessControl does.
		/// </summary>
		void Update(bool replace, AccessControlSpecifier acl);
		AccessControlSpecifier GetACL();
		string ToDebugString();
	}



	#endregion
	#region IOpenAuthenticationServiceDriver

	public interface IOpenAuthenticationServiceDriver : IAuthenticationServiceDriver
	{
		object Validate(object argument);
	}
	#endregion
	#region ILockManager

	public interface ILockHandle
	{
		bool Modified { get; set; }
	}

	public interface ILockManager
	{
		/// <summary>
		/// Acquire takes an exclusive flag and untyped data and returns an ILockHandle; Release
		/// takes a handle back as object, and Drop takes only the URI.
		/// </summary>
		ILockHandle Acquire(string uri, bool exclusive, object cdata);
		ILockHandle Release(string uri, object h);
		void Drop(string uri);
		ILockHandle QueryLock(string uri, object key);
		LockInformationCollection GetLocks(string uri);
	}

	#endregion
	#region IModifiedStreamManager

	public interface IModifiedStreamManager : ILockManager
	{
		/// <summary>
		/// Write is given the ILockHandle that ILockManager.Acquire returned, since this interface
		/// extends ILockManager.
		/// </summary>
		void Write(string uri, Stream input, ILockHandle lockhandle);
		Stream Read(string uri);
		/// <summary>
		/// Discard takes both the URI and a stream.
		/// </summary>
		void Discard(string uri, Stream s);
	}

	#endregion
	#region INamedPipeServer


	public interface INamedPipeServer
	{
		string PipeName { get; }
		void Start( );
		void Stop( );
	}



	#endregion
	#region INamespaceChangeStoreHandle


	public interface INamespaceChangeStoreHandle : IHandleObject
	{
		IChangeSetStore		Store { get; }
		IStorageHandle		Storage { get; }
		object ApplicationTemplate { get; }
		Byte[]	Anchor { get; }
		IPrincipalHandle	Owner { get; }
	}



	#endregion
	#region INamespaceHandle


	/// <summary>
	/// Combines service lookup, handle object, URI, label, storage binding, existence and
	/// attachment contracts into one namespace handle.
	/// </summary>
	public interface INamespaceHandle : IServiceProvider, IHandleObject, IObjectWithURI, IHandleObjectWithLabel, IObjectWithStorageBinding, IObjectExistence, IHandleAttachments
	{
		bool IsWritable { get; }
		bool IsRoot { get; }
		bool IsDirectory { get; }
		bool IsFile { get; }
		bool IsAttribute { get; }
		ContentType ContentType { get; }
		string[] Path { get; }
		/// <summary>
		/// Both Path and Remaining are string arrays of path segments.
		/// </summary>
		string[] Remaining { get; }
		NamespacePathSpecifier GetRightSpecifier();
		bool SatisfiesCondition( object condition );
		/// <summary>
		/// SetCondition switches one condition on or off; SatisfiesCondition tests it.
		/// </summary>
		void SetCondition( bool enable, object condition );
	}



	#endregion
	#region INamespaceHandleWithIO


	public interface INamespaceHandleWithIO
	{
		INamespaceIO IO { get; }
	}



	#endregion
	#region INamespaceIOBinding


	public interface INamespaceIOBinding
	{
		INamespaceHandle Current { get; }
		INamespaceIO IO { get; }
	}



	#endregion
	#region INamespaceManager

	public interface INamespaceIOStatus : INamespaceIO
	{
		void WaitReady();
	}
	public interface INamespaceIOTransferStatus
	{
		NamespaceTransferStatus GetTransferState();
	}
	public interface INamespaceIOStore : INamespaceIO
	{
		IStorageHandle Storage { get; }
		IEnumerable<NamespacePolicyInfo> Policies { get; }

		object Snapshot(SnapshotCreateParameters options);
	}
	public interface INamespaceManager : IHandle, IReferenceCountedObject, IObjectWithExecutionTarget, IObjectWithURI
	{
		IEnumerable< INamespaceIOBinding > Bindings { get; }
		bool HasRoot { get; }
		INamespaceHandle	CreateRootHandle(INamespaceIO n);
		/// <summary>
		/// The factory is a Func, so the manager can create a handle on demand when none is found
		/// for the path.
		/// </summary>
		INamespaceHandle	LookupHandle(INamespaceHandle container, IEnumerable< string > relativepath, Func< INamespaceHandle > factory);
		INamespaceHandle LookupHandle(Uri uri);
		/// <summary>
		/// The out array receives the URI segments the match did not consume.
		/// </summary>
		INamespaceHandle LookupHandle(Uri uri, out string[] remainder);
		INamespaceHandle	OpenRelative(IExecutionContext ec, INamespaceHandle container, IEnumerable< string > segments);
		INamespaceHandle			RegisterHandle(INamespaceHandle handle);
		void						UnRegisterHandle(INamespaceHandle handle);
		/// <summary>
		/// Registers a factory per URI string; the factory is itself given a string.
		/// </summary>
		void						RegisterFactory(string uri, Func< string, INamespaceHandle > factory);
		/// <summary>
		/// Invalidation can target one handle, a set of paths or a whole INamespaceIO.
		/// </summary>
		void						InvalidateHandle(INamespaceHandle handle, NamespaceInvalidateOptions options);
		void						InvalidatePath(IEnumerable<string> uris, NamespaceInvalidateOptions options);
		void						InvalidateNamespace(INamespaceIO io);
		Stream						OpenModifyStream(IExecutionContext ec, INamespaceHandle handle, StreamOpenModifyMode mode);
		INamespaceHandle			GetRoot(object specifier = null);
		/// <summary>
		/// GetRoot and SetRoot share an optional specifier that defaults to null.
		/// </summary>
		void						SetRoot(INamespaceHandle handle, object specifier = null);
		IPolicyHandle				LookupPolicy(byte[] policykey);
		VirtualObjectInfoCollection GetVirtualObjectInfo( );
	}



	#endregion
	#region INamespaceObjectBroker

	public interface INamespaceObjectBroker
	{
		void						Connect(object source, string[] path );
		IExecutionTarget Target { get; }
		INamespaceHandle Root { get; }
		/// <summary>
		/// Two Connect overloads: one binds an untyped source to a path and returns nothing, the
		/// other takes a binding and returns a NamespacePathSpecifier.
		/// </summary>
		NamespacePathSpecifier Connect(NamespaceBrokerBinding binding);
		NamespacePathSpecifier QueryBinding(object n);
		Stream AcquireContentStream(IEnumerable<string> path);
	}
	#endregion
	#region INetworkIdentity

	public interface INetworkIdentity
	{
		ISecurityPrincipal Owner { get; }
		string DeviceName { get; }
		Address LogicalAddress { get; }
	}
	#endregion
	#region INetworkEndPointSelector


	public interface INetworkEndPointSelector
	{
		/// <summary>
		/// Returns a double score for an endpoint instead of a bool, so endpoints can be ranked
		/// against each other.
		/// </summary>
		double Match(NetworkEndPointDescriptor ep);
	}



	#endregion
	#region INetworkManager


	public interface INetworkManager : IHandle
	{
		bool				EnableHostsFileMapping { get; set; }
		bool				DisableTransvalidation { get; set; }
		bool				ValidateRemoteClientAccess(object context, System.Net.EndPoint remote, System.Net.EndPoint local);
		NetworkNameBindResult SetNameBinding(NetworkNameBindParameters parameters);
		NetworkNameBindResult ClearNameBinding(NetworkNameBindParameters parameters);
		object				TransvalidateLocator(IExecutionContext ec, object service, object argument);
		bool				DisableEndPoint(System.Net.EndPoint ep, bool disable);
		bool				IsPrivateIP(System.Net.IPAddress address);
	}



	#endregion
	#region INetworkSessionWithTarget


	public interface INetworkSessionWithTarget
	{
		void ReportTargetClosing(IExecutionTarget target);
	}



	#endregion
	#region INotificationManager



	public interface INotificationManager
	{
		/// <summary>
		/// urgent is a plain flag; the queued item is returned to the caller.
		/// </summary>
		SessionNotifyItem			Queue(SessionNotifyWriteCommand node, bool urgent);
		/// <summary>
		/// Reads from a sequence number with a double timeout and a requestor tag.
		/// </summary>
		SessionNotifyItemCollection ReadNotifications(long sequence, double timeout, String requestortag);
		long						GetLastSequence(object key);
		void						SetLastSequence(object key, long value);
		/// <summary>
		/// Returns an untyped object; matching items are delivered to the receiver, whose bool
		/// result is returned to the manager.
		/// </summary>
		object						BeginReadNotifications(long sequence, Func< StereoType, bool > filter, Func< SessionNotifyItemCollection, bool > receiver);
		/// <summary>
		/// once defaults to false; the returned object stands for the trigger.
		/// </summary>
		object						RegisterTrigger(Func< SessionNotifyItem, bool > filter, Action< SessionNotifyItem > handler, bool once=false);
	}



	#endregion
	#region IObjectInformationSource


	public interface IObjectInformationSource
	{
		/// <summary>
		/// Only the identifier is required; instance and format default to null.
		/// </summary>
		IEnumerable< object > GetInformation(object identifier, string instance = null, object format=null);
	}



	#endregion
	#region IObjectInvoke


	public interface IObjectInvoke
	{
		/// <summary>
		/// Preparing and running are split: Prepare returns a Func, and the result appears only
		/// when that delegate is invoked.
		/// </summary>
		Func< object > Prepare(IExecutionContext ec, object[] arguments);
	}


	#endregion
	#region IObjectWithAccessControl


	public interface IObjectWithAccessControl
	{
		AccessControlSpecifier GetAccessControl( );

		/// <summary>
		/// replace is given along with the new list on each call.
		/// </summary>
		void SetAccessControl( bool replace, AccessControlSpecifier acl );
	}


	#endregion
	#region IPlatformCertificateObject


	public interface IPlatformCertificateObject : IHandle
	{
		ICertificate Certificate { get; }
	}



	#endregion
	#region IPlatformInstaller


	[ObjectFactory]
	public interface IPlatformInstaller
	{
		void Install(object argument);
	}



	#endregion
}
