using System;
using System.Diagnostics;
using System.Linq;
using System.Collections.Generic;

using Security;

using Common;

using QUASADEX.Diagnostics;
using QUASADEX.Commands;
using QUASADEX.Extensions;
using QUASADEX.Operations;
using QUASADEX.Interfaces;
using QUASADEX.Exceptions;
using QUASADEX.StereoTypes;
using static QUASADEX.Converter.CommonConverters;
using QUASADEX.Commands.Session;
using QUASADEX.Commands.Security;

namespace QUASADEX.Security.Abstract
{
	/// <summary>
	/// Use an authority connector to communicate with an authority to create certificates.
	/// </summary>
	public abstract class AuthorityConnector : Handles.Handle, IAuthorityConnector
	{
		/// <summary>
		/// Base for connectors that send certificate-request messages to an authority through
		/// session commands.
		/// </summary>
		public abstract String URI { get; }
		public virtual String ACHint { get; protected set; }
		public String Interaction => _interaction;
		public virtual Boolean IsReady => _initialized;
		public String Realm => _parameters.Realm;
		public String RequestedName => _parameters.RequestedName;
		public IEnumerable<ISecurityPrincipal> Authorities => _authorities;
		public CertificateRequestActivationOptions Options => _options;
		/// <summary>
		/// A realm takes precedence over the requested name when addressing the authority.
		/// </summary>
		protected String Selector => Realm ?? RequestedName;

		private readonly List<ISecurityPrincipal> _authorities;
		private readonly AuthorityConnectorParameters _parameters;
		private readonly String _interaction;
		private String _requestidentifier;
		private IKeyStoreHandle _store;
		private CertificateRequestActivationOptions _options;
		private Boolean _initialized;

		protected AuthorityConnector (IExecutionTarget et, AuthorityConnectorParameters parameters) : base (et)
		{ 
			_parameters = parameters ?? throw (new ArgumentNullException());
			// Each connector instance gets its own random interaction identifier.
			_interaction = SessionIdentifier.CreateRandom().Data.ToBase32();
			_authorities = new List<ISecurityPrincipal>();
		}

		/// <summary>
		/// Return a string representation of this instance.
		/// </summary>
		/// <returns></returns>
		public override String ToString() => GetType().Name + "(" + new Object[] { base.ID, Realm, RequestedName, URI }.ToSeparatorList (", ") + ")";

		public override StereoType GetKind() => new AuthorityConnectorStereoType();

		/// <summary>
		/// Initialize this connector
		/// </summary>
		public virtual void Initialize (IKeyStoreHandle store, Object options, IExecutionContext ecrequesting)
		{
			// Initialization is allowed only once; a second call throws and leaves the earlier
			// store and options in place.
			if (_initialized == false)
			{
				_store = store;
				// A null options value means no activation options (0).
				_options = options == null ? 0 : (CertificateRequestActivationOptions)options;
				_initialized = true;
			}
			else { throw (new InvalidOperationException ($"E2176-02: authority connector was already initialized.")); }
		}

		/// <summary>
		/// Transact the binary message to the authority server.
		/// </summary>
		/// <param name="mbin"></param>
		/// <returns></returns>
		public abstract Object Transact (Object mbin);

		/// <summary>
		/// Trace a protocol message when tracing is enabled for this connector type.
		/// </summary>
		/// <param name="ind"></param>
		/// <param name="m"></param>
		protected void TraceMessage (String ind, Byte[] m)
		{
			if (ClassTrace.IsTraceEnabled (GetType()))
			{
				Log.Create (LogSeverity.Trace).WithHeader ("[{0}] {1}", GetType().Name, ind).WithData (HexDump.Convert (m, 16)).Submit();
			}
		}

		/// <summary>
		/// Create a session command that wraps the protocol payload. 
		/// </summary>
		/// <param name="m"></param>
		/// <returns></returns>
		protected CommandRequest CreateRequest (Object m)
		{
			// _requestidentifier is null on the first request and is then taken from each response
			// in ExtractResponse.
			var cmd = 
				new AuthorityCertificateRequestCommand
				{
					CertReqID = _requestidentifier,
					Interaction = Interaction,
					Selector = Selector,
					Data = m
				};
			Log.Forward ("M2176-06: connector on {0} selector {1} ...", Target.TargetIdentifier, cmd.Selector);
			return new CommandRequest { Command = cmd };
		}

		/// <summary>
		/// Process errors that were contained in the result.
		/// </summary>
		/// <param name="result"></param>
		protected void ProcessResponseErrors (CommandResult result)
		{
			if (result.HasErrors)
			{
				// Any error item makes the whole result fail, even when a response is also
				// present.
				throw (new RemoteInvocationException ($"E2127-14: authority connector [{this}] failed.", result.Items.OfType<Commands.Errors.ErrorInfo>()));
			}
		}

		/// <summary>
		/// Add an authority.
		/// </summary>
		/// <param name="principal"></param>
		protected void AddAuthority (ISecurityPrincipal principal) => _authorities.Add (principal);

		/// <summary>
		/// Process the certificate information result that was returned by the transact.
		/// </summary>
		/// <param name="result"></param>
		protected void ProcessAuthorityCertificateStatus (AuthorityCertificateInformation result)
		{
			// The authority certificate is opened against the store given to Initialize, so
			// Initialize has to run first.
			var cmd = new Commands.Identity.IdentityOpenCommand { Locator = result.Certificate, KeyStore = _store };
			Target.ExecuteExtract<IPrincipalHandle> (out var r, cmd);
			AddAuthority (r);
		}

		/// <summary>
		/// Extract the enclosed binary protocol message from command result that was returned by the transact.
		/// </summary>
		/// <param name="result"></param>
		/// <returns></returns>
		protected Byte[] ExtractResponse (CommandResult result)
		{
			ProcessResponseErrors (result);
			// Errors are checked before the response is looked up, so the ErrorInfo branch below
			// is reached only when HasErrors is false.
			if (result.Items.OfType<AuthorityCertificateRequestResult>().FirstOrDefault() is AuthorityCertificateRequestResult r == false)
			{
				if (result.Items.OfType<Commands.Errors.ErrorInfo>().FirstOrDefault() is Commands.Errors.ErrorInfo c)
				{
					var m = $"E2705-14: authority connector [{this}] request failed at {Environment.MachineName}:{Process.GetCurrentProcess().Id} selector {Selector.Quote()}.";
					var e = QUASADEX.Converter.CommonConverters.ErrorInfoConverter.ConvertToException(c);
					Log.CreateWarning().WithHeader (m).WithExceptionData (e).WithStackTrace().Submit();
					throw (new AuthorityConnectorException (m, e));
				}
				throw (new AuthorityConnectorException ($"E2175-15: result did not contain an authority-response, got [{result.Items.ToSeparatorList (", ")}].", null));
			}
			// A null hint keeps the previous hint, while the request id is always replaced, even
			// with null.
			if (r.ACHint != null) { ACHint = r.ACHint; }
			_requestidentifier = r.CertReqID;
			return r.Data;
		}

		/// <summary>
		/// Clone this connector object.
		/// </summary>
		/// <param name="caller"></param>
		/// <param name="p"></param>
		/// <returns></returns>
		public virtual IAuthorityConnector Clone (ISecurityPrincipal caller, AuthorityConnectorParameters p) => throw (new NotSupportedException ($"E2176-05: authority connector [{this}] does not support cloning."));
	}
}
