/*
 * Manages password and activation-code operations for a principal that must hold a private key,
 * and provides principal handles that name themselves, answer service lookups, sign and verify DSA
 * data and resolve other principals by running commands on their execution target. A remote
 * principal handle stands in for a principal hosted elsewhere: most of its properties read the
 * hosted principal and throw until it is present. On the serving side, a host object answers Open
 * and Transact calls by asking the manager for the hosted identity on every call. The manager gets
 * that identity by queuing an event and waiting for its validated result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QUASADEX;
using QUASADEX.Attributes;
using QUASADEX.Commands;
using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Content.Specifiers;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Identity.Results;
using QUASADEX.Commands.Platform;
using QUASADEX.Commands.Security;
using QUASADEX.Commands.Session;
using QUASADEX.ContentTypes.Security;
using QUASADEX.Diagnostics;
using QUASADEX.Extensions;
using QUASADEX.Handles;
using QUASADEX.Interfaces;
using QUASADEX.Security.Implementation.RemotePrincipal;
using QUASADEX.Security.Implementation.RPM;
using QUASADEX.StereoTypes;
using QUASADEX.Trust;
using QUASADEX.Trust.Scopes;
using QUASADEX.Trust.Statements;
using Common;
using Cube.Interface.Security;
using Security;
using Security.ECAP;
using Security.Handles;
using Security.Interfaces;
using Security.Interfaces.Authorities;
using Security.Interfaces.Certificates;
using Security.Interfaces.KeyStores;
using Security.Interfaces.Passwords;
using Security.Interfaces.Principals;
using Security.Principals;
using Security.Serialization;

namespace QUASADEX.Security
{
	/// <summary>
	/// Abstract base whose service lookup returns either the manager itself or the key-store
	/// container it was given.
	/// </summary>
	public abstract class PasswordManager : Handle, IPasswordManager, IPasswordService, IServiceProvider, ISupportAssetQuery
	{
		/// <summary>
		/// Writes go through SetDisableMessage, which logs only when the value actually changes.
		/// </summary>
		public bool DisableActivationMessageSending
		{
			get
			{
				return _disablemessage;
			}
			set
			{
				SetDisableMessage(value);
			}
		}

		public ISecurityPrincipal Identity
		{
			get
			{
				return _identity;
			}
		}

		/// <summary>
		/// When non-null, this exact value is returned as every locally generated activation code
		/// instead of a hashed one.
		/// </summary>
		public string StaticActivationCode
		{
			get;
			set;
		}


		private readonly IKeyStoreContainerHandle _collection;
		private readonly IPrincipalHandle _identity;
		private bool _disablemessage;
		/// <summary>
		/// Protected and false by default; only gates the log entries written in
		/// DispatchSendActivationCode.
		/// </summary>
		protected bool Verbose = false;

		/// <summary>
		/// The certificate is refreshed before HasPrivateKey is read, so the check sees the current
		/// certificate; a missing private key throws, while a name that is not trusted is only
		/// logged. The casts throw InvalidCastException if the handle does not implement
		/// ISecurityPrincipal.
		/// </summary>
		public PasswordManager(IExecutionTarget et, IKeyStoreContainerHandle c, IPrincipalHandle id)
			: base(et)
		{
			if (c == null) throw new ArgumentNullException();
			if (id == null) throw new ArgumentNullException();
			id.Refresh(PrincipalRefreshOption.Certificate);
			if (!((ISecurityPrincipal)id).HasPrivateKey) throw new ArgumentException("E2263-15: password manager identity requires private key.");

			if (!((ISecurityPrincipal)id).IsTrustedName) Log.Restraint("R2263-16: password manager identity SHOULD have a trusted-name.");
			_collection = c;
			_identity = id;
		}
        public override StereoType GetKind()
        {
	        return new PasswordServiceManagerStereoType();
        }

		/// <summary>
		/// True only for a PasswordServiceManagerStereoType instance; the requestor is ignored.
		/// </summary>
		public bool Match(object argument, object requestor)
        {
	        return argument is PasswordServiceManagerStereoType;
        }

		/// <summary>
		/// The manager's own type is tested first, so a type satisfied by both the manager and the
		/// container returns the manager; anything else yields null.
		/// </summary>
		public virtual object GetService(Type stype)
		{
			if(stype.IsAssignableFrom(GetType()))
			{
				return this;
			}
			else if(stype.IsAssignableFrom(_collection.GetType()))
			{
				return _collection;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Returns a new context bound to the manager's identity on every call.
		/// </summary>
		public virtual IPasswordContext CreateContext()
		{
			var ctx = new PasswordContext(_identity);
			return ctx;
		}

		/// <summary>
		/// A local code is made when sending is disabled or the subscriber name ends with the
		/// reserved suffix; otherwise the code comes back from the send command. A null name throws
		/// NullReferenceException at EndsWith.
		/// </summary>
		public virtual string SendActivationCode(string subscribername)
		{
			string specialcode;

			if (DisableActivationMessageSending || subscribername.EndsWith("subscribers.example"))
			{
				specialcode = CreateStaticActivationCode(subscribername);
			}
			else
			{
				specialcode = DispatchSendActivationCode(subscribername);
			}
			return specialcode;
		}

		/// <summary>
		/// The password is captured in a lambda and encoded as UTF-8 only when the key handle
		/// invokes it.
		/// </summary>
		public void SetPassword(string username, string password)
		{
			var ctx = new PasswordContext(_identity);
			ctx.SetPassword(username, new global::Security.Handles.PlainTextPasswordKeyHandle(() => password.ToUTF8()));
		}

		#region Internal Methods

		private string CreateStaticActivationCode(string subscribername)
		{
			// Without a static code, the string subscriber + "_" + time ticks is SHA-256 hashed,
			// Base32 encoded and cut to its first 5 characters; for "alice" the hashed input is
			// "alice_" followed by the tick count, so two calls get different codes.
			var specialcode = StaticActivationCode ?? (subscribername + "_" + UniqueTimeSource.GetUniqueTime().Ticks.ToString()).ToSHA256().ToBase32().Substring(0, 5);
			// No message is sent on this path, so the code is written to the log at highlight
			// level.
			Log.Highlight("M2439-07: subscriber " + subscribername.Quote() + " activation code " + specialcode + " was not submitted.");
			return specialcode;
		}

		/// <summary>
		/// Sends an ActivationSendCommand with this manager's identity as sender and the manager as
		/// context. On failure it logs only when Verbose and rethrows, so the caller sees the
		/// original exception.
		/// </summary>
		private string DispatchSendActivationCode(string subscribername)
		{
			ActivationSendResult code;
			var actcmd = new ActivationSendCommand();
			actcmd.Sender = Identity;
			actcmd.SubscriberName = subscribername;
			actcmd.Context = this;
			try
			{
				Target.ExecuteExtract(out code, actcmd);
				if (Verbose) Log.Information("M2158-17: {0}", "PASS [" + ToString() + "] activation code transmitted to " + subscribername.Quote() + ".");
			}
			catch (Exception ex)
			{
				if (Verbose) Log.CreateDebug().WithSeverity(LogSeverity.Warning).WithHeader("W2253-08: {0}", "PASS [" + ToString() + "] sending activation code to " + subscribername.Quote() + " failed:\n" + ex.ToSummaryString()).Submit();
				throw;
			}
			return code.ActivationCode;
		}
		/// <summary>
		/// Setting the value it already holds neither changes state nor logs.
		/// </summary>
		private void SetDisableMessage(bool value)
		{
			if (_disablemessage != value)
			{
				_disablemessage = value;
				Log.Warning("M2553-13: password manager [" + ToString() + "] activation message sending " + (_disablemessage ? "disabled" : "enabled") + ".");
			}
		}
		#endregion Internal Methods

	}
}

namespace QUASADEX.Security
{
	/// <summary>
	/// Abstract principal; subclasses supply PrimaryName, GetKey and GetEncodedCertificate, and the
	/// other names are built from these.
	/// </summary>
	[HtmlConverter("IdentityToHtmlConverter")]
	public abstract class PrincipalHandle : QUASADEX.Security.Principals.PrincipalHandle1Z0, IObjectWithStereoType, IKnowImAnAsset, IServiceProvider, ISecurityPrincipal, IAttachmentSigner, ISecurityProtocolFactory, ISecurityProtocolClientFactory, ISecurityProtocolServerFactory, IPrincipalCertificates, IPrincipalReferenceSource, ICertificateKey, IPrincipalTrust, IPrincipalSigner, IPrincipalSearch, ISecurityPrincipalResolver, ITrustContainer, IPrincipalServices, IObjectWithURI
	{
		// Property here
		public abstract override string PrimaryName
		{
			get;
		}
		public abstract global::Security.Key GetKey();
		public abstract byte[] GetEncodedCertificate();
		/// <summary>
		/// A trusted name is used alone; otherwise the key ID is appended, e.g. PrimaryName "alice"
		/// becomes "alice/" followed by the key ID.
		/// </summary>
		public override string QualifiedName
		{
			get { return IsTrustedName ? PrimaryName : FullName; }
		}

		public string FullName
		{
			get { return PrimaryName + "/" + KeyID; }
		}
		public override string Name
		{
			get { return QualifiedName; }
		}
#region Construction
		public PrincipalHandle(IExecutionTarget et) : base(et)
		{
		}

		/// <summary>
		/// Key ID, handle ID and name, with a trailing " *" when the principal holds a private key.
		/// </summary>
		public override string DebugLineName
		{
			get
			{
				return KeyID.To20String() + " " + ID.ToString() + " " + Name + (HasPrivateKey ? " *" : "");
			}
		}
		public void Requery()
		{
			QueueEvent(new RequestFreshnessEvent(true));
		}

		public override StereoType GetKind()
		{
			return new PrincipalStereoType();
		}
		/// <summary>
		/// Wraps the bytes in a binary specifier typed as an ECI certificate and returns the
		/// principal extracted from CertificateLoadCommand; context is not used here.
		/// </summary>
		public virtual ISecurityPrincipal LoadCertificate(byte[] data, object context)
		{
			var bcs = new BinaryContentSpecifier() { Data = data };
			((ContentSpecifier)bcs).ContentType = new ECICertificateContentType();
			
			ISecurityPrincipal np;
			Target.ExecuteExtract(out np, new CertificateLoadCommand() { Certificate = bcs });
			return np;
		}
		/// <summary>
		/// Validation gets this handle as its service provider, so anything it needs comes through
		/// GetService below; the same instance is returned.
		/// </summary>
		public virtual ICertificate ValidateCertificate(ICertificate c)
		{
			c.Validate((IServiceProvider) this);
			return c;
		}
		/// <summary>
		/// Only a certificate whose hash string equals the current one is accepted, so this
		/// refreshes the same certificate rather than replacing it.
		/// </summary>
		public override void UpdateCertificate(IKeyStoreHandle ks, ICertificate certificate)
		{
			if (certificate == null) throw new ArgumentNullException();
			if (Certificate == null) throw new InvalidOperationException("E3518-06: principal had no current certificate.");
			if (certificate.CertHashString != Certificate.CertHashString) throw new ArgumentException("E3518-07: principal certificate did not match.");
			EffectuateUpdateCertificate(ks, certificate);
		}
		/// <summary>
		/// Catalog identifiers are updated before the base handler runs.
		/// </summary>
		protected override void OnPrincipalAccepted()
		{
			UpdateCatalogIdentifiers();
			base.OnPrincipalAccepted();
		}
		protected virtual void CompleteNames()
		{
			QueueEvent(new InitializeEvent());
		}

		/// <summary>
		/// Order here: catalog identifiers, then registration, then the trust taken from the
		/// platform.
		/// </summary>
		protected override void OnBeforeFreshnessRequest()
		{
			UpdateCatalogIdentifiers();
			RegisterSelf();
			SetTrust(QueryPlatformTrust());
		}

		/// <summary>
		/// Each Intent the platform reports for this key ID becomes an explicit statement in global
		/// scope, and they are merged into one collection statement.
		/// </summary>
		private QUASADEX.Trust.TrustStatement QueryPlatformTrust()
		{
			var ctc = Target.ExecuteExtract<Intent[]>(new PlatformSecurityKeyQualifyCommand { KeyIdentifier = KeyID });
			var et = ctc.Select(u => new ExplicitTrustStatement(u, this, null, new GlobalTrustScope()));
			return TrustCollectionStatement.Combine(et);
		}

		protected virtual void SetPrivateKeyPresent()
		{
			SetTrust(new PrivateKeyHolderStatement());
		}
		/// <summary>
		/// By default only the key is reloaded; the key store and certificate arguments are not
		/// used.
		/// </summary>
		protected virtual void EffectuateUpdateCertificate(IKeyStoreHandle ks, ICertificate cert)
		{
			RefreshKey();
		}

		/// <summary>
		/// The returned key is discarded; any effect comes from the subclass's GetKey.
		/// </summary>
		protected virtual void RefreshKey()
		{
			GetKey();
		}
		/// <summary>
		/// Becoming an asset is allowed only on the handle's own target; any other target throws
		/// NotSupportedException.
		/// </summary>
		public override void BecomeAnAsset(IExecutionTarget target, IAssetIdentifier id, int sequence)
		{
			if (Target != target)
			{
				throw new NotSupportedException("[" + this + "] cannot inherit.");
			}

			base.BecomeAnAsset(target, id, sequence);
		}
		/// <summary>
		/// Branches are tested in order. IPrincipalAuthority returns the first attached authority
		/// handle or throws if there is none; IPrincipalEncryption builds a new HCDProtection from
		/// the current key on each call; any IKeyStoreService type is forwarded to the key store;
		/// unknown types yield null.
		/// </summary>
		public override object GetService(Type type)
		{
			if (type.IsAssignableFrom(GetType()))
			{
				return this;
			}
			else if (type == typeof (IPrincipalAuthority))
			{
				var f1 = Attachments.OfType<IAuthorityHandle>().FirstOrDefault();
				if(f1 ==  null)
				{
					throw new Exception("no authority associated with the principal.");
				}
				return f1;
			}
			else if (type == typeof (IPrincipalEncryption))
			{
				return new HCDProtection(this, GetKey());
			}
			else if (type == typeof (ITrustCollection))
			{
				return Trust;
			}
			else if (type == typeof (IExecutionTarget))
			{
				return Target;
			}
			else if (typeof (IKeyStoreService).IsAssignableFrom(type))
			{
				return KeyStore.GetService(type);
			}
			else if (type == typeof (IKeyStoreHandle))
			{
				return KeyStore;
			}
			else if (type == typeof (IKeyStore))
			{
				return KeyStore.GetService<IKeyStore>();
			}

			return null;
		}


		/// <summary>
		/// NoWait lets registration run without blocking this refresh, and the NoCapture context is
		/// disposed once Execute returns.
		/// </summary>
		protected override void RegisterSelf()
		{
			using (var ec = Target.CreateContext(ExecutionOptions.NoCapture))
			{
				var ic = new IdentityRegisterCommand();
				ic.Argument = this;
				ic.NoWait = true;
				Target.Execute(ic);
				
			}
		}

		/// <summary>
		/// The single name or key ID becomes a certificate keyword qualifier, which is then
		/// translated into digests.
		/// </summary>
		protected override DigestCollection GetDigestOfIdentifier(string signerqnameorkeyid)
		{
			IQualifier qualifier = QUASADEX.Converter.CommonConverters.QualifierFactory.CreatePrincipalCertificateKeyword(new string[] { signerqnameorkeyid });
			DigestCollection digests = QUASADEX.Converter.CommonConverters.QualifierConverter.TranslateKeywords(qualifier);
			return digests;
		}

		#endregion Creation

		#region Security Protocol Factory

		public ISecurityProtocolTerminal CreateClient()
		{
			return new ECAProtocolFactory().CreateClient(this, 0L);
		}

		public ISecurityProtocolTerminal CreateServer()
		{
			return new ECAProtocolFactory().CreateServer(this);
		}

		#endregion Security Protocol Factory

		#region Attachment Signer Service

		/// <summary>
		/// The signature is r followed by s, the layout VerifyDSASignature splits apart.
		/// </summary>
		public override byte[] CalculateDSASignature(byte[] m)
		{
			byte[] signr;
			byte[] signs;
			this.GetService<IDSASigner>().DSASign(m, Certificate.GetPublicKey(), out signr, out signs);
			return signr.Concat(signs);
		}

		public byte[] CalculateDSASignature(byte[] m, global::Security.Key signer)
		{
			byte[] signr;
			byte[] signs;
			this.GetService<IDSASigner>().DSASign(m, signer, out signr, out signs);
			return signr.Concat(signs);
		}
		public bool VerifyDSASignature(byte[] m, byte[] verifydata)
		{
			return VerifyDSASignature(m, Certificate.GetPublicKey(), verifydata);
		}
		/// <summary>
		/// verifydata is cut into equal halves: 64 bytes give r = bytes 0–31 and s = bytes 32–63;
		/// with an odd length such as 65, half is 32 and the last byte is not read. Failures are
		/// logged only when ShowWarnings is set.
		/// </summary>
		public bool VerifyDSASignature(byte[] m, global::Security.Key signer, byte[] verifydata)
		{
			bool valid;
			byte[] r;
			byte[] s;
			int half = verifydata.Length/2;
			r = new byte[half];
			s = new byte[half];
			Array.Copy(verifydata, 0, r, 0, half);
			Array.Copy(verifydata, half, s, 0, half);
			valid = this.GetService<IDSASigner>().DSAVerify(m, signer, r, s);
			if (!valid && ShowWarnings) Log.CreateWarning().WithHeader("W2322-31: DSA signature validation error.")
				.WithData("signer key-identifier: " + signer.ID.To20String() + "\nprincipal: [" + this + "]").Submit();
			return valid;
		}

		#endregion Security Handle Signing

		#region Certificate Services
		/// <summary>
		/// Installs into this principal's key store through a new CertificateApplicator.
		/// </summary>
		public ISecurityPrincipal InstallCertificate(byte[] cert, global::Security.Key alpha, byte[] s)
		{
			var applicator = new CertificateApplicator();
			return applicator.InstallCertificate(KeyStore, cert, alpha, s);
		}
		#endregion Certificate Services

		#region Security Principal Common Services

		/// <summary>
		/// Only an exact ordinal match on KeyID returns this handle; names, including its own, are
		/// resolved by an IdentityResolveCommand with this handle as actor.
		/// </summary>
		ISecurityPrincipal ISecurityPrincipalResolver.GetPrincipal(string nameorkeyid)
		{
			if (KeyID == nameorkeyid)
			{
				return this;
			}

			Log.Debug("[{0}][GetPrincipal] {1}", this, nameorkeyid);
			var rc = new IdentityResolveCommand();
			rc.Name = nameorkeyid;
			rc.Actor = this;
			rc.Scope = new Legacy1736ResolutionScope();
			return Target.ExecuteExtract<ISecurityPrincipal>(rc);
		}

		#endregion Security Principal Common Services
		
	}
}

namespace QUASADEX.Security
{
	/// <summary>
	/// Stands in for a principal hosted behind Connector; the device principal loads certificates,
	/// and the hosted principal supplies the key, certificate and names.
	/// </summary>
	internal class RemotePrincipalHandle : RemotePrincipalHandle2Z0, ICertificateKey
	{
		public override sealed IExecutionTarget Connector { get; }

		public override sealed ISecurityPrincipal DevicePrincipal { get; }
		/// <summary>
		/// Throws while no hosted principal is present; otherwise always true.
		/// </summary>
		public override bool HasPrivateKey
		{
			get
			{
				ValidateHosted();
				return true;
			}
		}

		public override string KeyID
		{
			get { return ValidateHosted().KeyID; }
		}

		public bool IsAnonymous
		{
			get { return false; }
		}

		/// <summary>
		/// Unlike KeyID, this and PrimaryName return false or null before hosting instead of
		/// throwing.
		/// </summary>
		public override bool IsSelfSigned
		{
			get
			{
				return IsHosted ? ValidateHosted().Certificate.IsSelfSigned : false;
			}
		}

		public override string PrimaryName
		{
			get { return IsHosted ? ValidateHosted().Certificate.UPN : null; }
		}

		public override sealed string RequestedName { get; }
		/// <summary>
		/// The requested name defaults to the device certificate's UPN, and the handle starts in
		/// the Initial state.
		/// </summary>
		public RemotePrincipalHandle(IExecutionTarget et, IExecutionTarget connector, ISecurityPrincipal deviceprincipal, string requestedname = null)
			: base(et)
		{
			if (connector == null) throw new ArgumentNullException();
			if (deviceprincipal == null) throw new ArgumentNullException();
			if (deviceprincipal.Certificate == null) throw new ArgumentException("E2167-12: device principal requires certificate.");

			Connector = connector;
			DevicePrincipal = deviceprincipal;
			RequestedName = requestedname ?? DevicePrincipal.Certificate.UPN;
			SetState(new Initial());
		}
		public override global::Security.Key GetKey()
		{
			return ValidateHosted().GetPublicKey();
		}

		public override byte[] GetEncodedCertificate() => ValidateHosted().GetEncodedCertificate();

		public override IIdentityReference GetIdentityReference(PrincipalReferenceKind kind = PrincipalReferenceKind.Default)
		{
			return HostedPrincipal.GetIdentityReference(kind);
		}



		/// <summary>
		/// The certificate is re-encoded to bytes and loaded through the device principal with this
		/// handle as context.
		/// </summary>
		public override IPrincipalHandle LoadCertificate(IExecutionContext ec, ICertificate cert)
		{
			return (IPrincipalHandle)DevicePrincipal.LoadCertificate(cert.GetBytes(), this);
		}

		public override object GetService(Type type)
		{
			if (type.IsAssignableFrom(GetType()))
			{
				return this;
			}
			return base.GetService(type);
		}

		/// <summary>
		/// When ready, the result is left as is; otherwise the hosted principal is substituted if
		/// present, and false means it cannot resolve yet.
		/// </summary>
		protected override bool ShouldResolve(ref ISecurityPrincipal result)
		{
			if (IsReady) return true;
			if (HostedPrincipal != null)
			{
				result = HostedPrincipal;
				return true;
			}
			return false;
		}

		protected override bool OnShutdownRequested()
		{
			bool rl = base.OnShutdownRequested();

			return rl;
		}

		/// <summary>
		/// Blocks until the OpenRemoteEvent has been processed and validated, then traces the
		/// elapsed time in seconds to three decimals.
		/// </summary>
		public override IRemotePrincipalHandle Initialize()
		{
			var sw = new System.Diagnostics.Stopwatch();
			sw.Start();
			Trace("initializing ...");
			this.QueueEvent(new OpenRemoteEvent()).WaitAndValidate<OpenRemoteEvent>();
			Trace("initialize took " + sw.Elapsed.TotalSeconds.ToString("0.000") + "s state [" + DebugState + "].");
			return this;
		}

		/// <summary>
		/// Gate used by the members that need the hosted principal; throws
		/// InvalidOperationException until it is set.
		/// </summary>
		private ISecurityPrincipal ValidateHosted()
		{
			if (HostedPrincipal == null) throw new InvalidOperationException("E2128-15: remote principal is not initialized.");
			return HostedPrincipal;
		}
	}
}

namespace QUASADEX.Security
{
	/// <summary>
	/// Serves one caller: each call asks the broker for the hosted identity on the caller's behalf.
	/// </summary>
	internal class RemotePrincipalHost : IRemotePrincipalTerminal, IRemotePrincipalHost
	{
		private  IRemotePrincipalManager _broker;
		private  ISecurityPrincipal _caller;
		/// <summary>
		/// Read once at construction; decides whether Transact submits its log entry.
		/// </summary>
		protected bool Verbose = ClassTrace.IsTraceEnabled(typeof(RemotePrincipalHostTraceFlag));
		public RemotePrincipalHost(IRemotePrincipalManager broker, ISecurityPrincipal caller)
		{
			if (broker == null) throw new ArgumentNullException("broker");
			if (caller == null) throw new ArgumentNullException("caller");
			if (caller.Certificate == null) throw new ArgumentException("caller certificate required.");
			_broker = broker;
			_caller = caller;
		}
		/// <summary>
		/// Acquires the hosted identity for the caller; the requested name is the handle that
		/// later requests name in Transact.
		/// </summary>
		public string Open(string requestedname, out byte[] certdata)
		{
			certdata = _broker.AcquireHostedIdentity(requestedname, _caller).Certificate.GetBytes();
			return requestedname;
		}
		/// <summary>
		/// Only ServiceRequest arguments are accepted. Each call re-acquires the hosted identity
		/// for request.Handle and builds a stub for the requested interface. The log entry is
		/// replaced on success, or marked as an error on failure, and submitted in finally only
		/// when tracing; exceptions are rethrown unchanged.
		/// </summary>
		public object Transact(object argument)
		{
			bool trace = Verbose;
			ServiceRequest request;
			if ((request = argument as ServiceRequest) == null) throw new ArgumentException("E2167-13: RMPS cannot process [" + argument + "].");
			var tr = Log.CreateDebug().WithHeader("M2197-19: RMPS transact ...");
			try
			{
				var host = _broker.AcquireHostedIdentity(request.Handle, _caller);
				var stub = KeyStoreServiceSerializerFactory.CreateStub(host, request.InterfaceType);
				var response = stub.Transact(request);
				// The handle is padded to 30 characters and followed by Interface.Method.
				tr = Log.CreateDebug().WithHeader("M2197-19: {0}", "RMPSX " + request.Handle.ToString().PadRight(30) + " [" + request.InterfaceType.Name + "." + request.MethodName + "]");
				return response;
			}
			catch (Exception ex)
			{
				tr = tr.WithSeverity(LogSeverity.Error).WithHeader("E2197-20: {0}", "RMPS transaction failed:\n" + ex.ToSummaryString()).WithExceptionData(ex);
				throw;
			}
			finally
			{
				if(trace) tr.Submit();
			}
		}
	}
}

namespace QUASADEX.Security
{
	/// <summary>
	/// Grants remote callers access to hosted identities from the key-store collection; acquisition
	/// runs through the event queue.
	/// </summary>
	internal class RemotePrincipalManager : RemotePrincipalManager0Z, IRemotePrincipalManager, ISupportAssetQuery
	{
		private Dictionary<string, ISecurityPrincipal> _cache;
		// Properties here
		protected override sealed IKeyStoreContainerHandle Collection { get; }

		public override sealed ISecurityPrincipal HostIdentity { get; }
		public RemotePrincipalManager(IKeyStoreContainerHandle storecollection, ISecurityPrincipal host)
			: base(storecollection)
		{
			Collection = storecollection;
			HostIdentity = host;
			_cache = new Dictionary<string, ISecurityPrincipal>();
		}

		public override StereoType GetKind()
		{
			return new RemotePrincipalManagerStereoType();
		}

		public bool Match(object argument, object requestor)
		{
			return argument is RemotePrincipalManagerStereoType;
		}

		public IRemotePrincipalTerminal GetPrincipalHost(ISecurityPrincipal caller)
		{
			return new RemotePrincipalHost(this, caller);
		}
		/// <summary>
		/// Reports every name as valid without any lookup.
		/// </summary>
		public RemotePrincipalHostingStatus QueryHostingStatus(string name)
		{
			return new RemotePrincipalHostingStatus() { IsValidName = true };
		}

		/// <summary>
		/// Queues the acquisition and blocks until the event is validated, then returns its Result.
		/// </summary>
		public ISecurityPrincipal AcquireHostedIdentity(string name, ISecurityPrincipal caller)
		{
			return (QueueEvent(new AcquireHostedIdentityEvent(name, caller)).WaitAndValidate<AcquireHostedIdentityEvent>()).Result;
		}

		/// <summary>
		/// Pairs a principal with a set of granted key identifiers, which starts empty.
		/// </summary>
		private class HandleEntry
		{
			public readonly ISecurityPrincipal Principal;
			public readonly HashSet<string> GrantedKeyIdentifiers = new HashSet<string>();
			public HandleEntry(ISecurityPrincipal p)
			{
				Principal = p;
			}
		}
	}
}
