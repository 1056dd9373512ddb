/*
 * Shared base for CUBE drivers: it checks the repository parameters, gives each instance a number,
 * and builds the security context, attachment signer, CUBE client and token lazily on first use.
 * InvalidateClient replaces the client and token lazies together, and the constructor calls it to
 * create them. The client factory receives this instance, which implements IAccessTokenFactory, so
 * token requests come back to ValidateToken. Tracing helpers are switched by class trace flags.
 * Signing helpers build attachment signatures, verify them and derive signer references.
 */
using DRATAVEL;
using DRATAVEL.Security;
using DRATAVEL.Data;
using DORLERIA.Diagnostics;
using DORLERIA.Drivers.CUBE.Data;
using DORLERIA.Exceptions;
using DORLERIA.Repositories;
using Common;
using global::Security.Context;
using global::Security.OAuth;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace DORLERIA.Drivers.CUBE.Abstract
{
	public abstract class CubeDriverBase : IServiceProvider, IAccessTokenFactory
	{
        /// <summary>
        /// Process-wide default for UseWebSocket; it applies to clients built afterwards by drivers
        /// that do not override UseWebSocket, because each client is only created on first Client
        /// access.
        /// </summary>
        public static bool UseWebSocketDefault = true;

		/// <summary>
		/// Shared counter for instance IDs; Interlocked.Increment gives concurrent constructors
		/// distinct values, starting at 1.
		/// </summary>
		private static int _seed;

		private readonly Lazy<ISecurityContext> _security;

		/// <summary>
		/// Not readonly because InvalidateClient swaps in a fresh Lazy, so the next Client read
		/// builds a new client.
		/// </summary>
		private Lazy<ICUBE4365Client> _client;

        private readonly Lazy<IAttachmentSigner> _signer;

		internal ICUBE4365Client Client => _client.Value;

		public CubeDriverBase(RepositoryDriverParameters parameters)
		{
			ID = Interlocked.Increment(ref _seed);
			Parameters = (parameters ?? throw new ArgumentNullException(nameof(parameters)));
            // Location is required; the exception names the Location property rather than the
            // parameters argument.
            Location = (parameters.Location ?? throw new ArgumentNullException(nameof(Location)));
            Protocol = Location.Split(':').FirstOrDefault();
            _security = new Lazy<ISecurityContext>(ValidateSecurity);
			_signer = new Lazy<IAttachmentSigner>(ValidateSigner);
			// Creates the client and token lazies; no client exists until Client is first read.
			InvalidateClient();
		}

        /// <summary>
        /// Gets the ID of this repository client or driver instance.
        /// </summary>
		internal int ID
		{
			get;
		}

        /// <summary>
        /// Gets the physical database location.
        /// </summary>
		public string Location
		{
			get;
		}

		internal RepositoryDriverParameters Parameters
		{
			get;
		}

		protected string Protocol
        {
            get;
        }

		public ISecurityContext Security => _security.Value;

		/// <summary>
		/// Falls back to "anonymous" when no security context was supplied or its UserName is null.
		/// </summary>
		public string UserName => Security?.UserName ?? "anonymous";

		protected virtual bool UseWebSocket => UseWebSocketDefault;

        /// <summary>
        /// True if either the CUBE IO trace flag or this class's own trace flag is on; ShowWarnings
        /// is also switched on by the warnings flag.
        /// </summary>
        protected virtual bool Verbose => ClassTrace.IsTraceEnabled(typeof(DORLERIACubeDriverIOTraceFlag)) || ClassTrace.IsTraceEnabled(typeof(CubeDriverBase));
        
		protected virtual bool ShowWarnings => Verbose || ClassTrace.IsTraceEnabled(typeof(DORLERIAWarningsTraceFlag));

		public override string ToString() => GetType().Name + "(" + ID.ToString() + ")";

        /// <summary>
        /// Logs at Trace severity; both Trace overloads do nothing when condition is false, so
        /// callers pass Verbose to gate output.
        /// </summary>
        protected void Trace(bool condition, string message, params object[] data)
        {
            if (condition)
                Trace(true, LogSeverity.Trace, message, data);
        }

        protected void Trace(bool condition, LogSeverity severity, string message, params object[] data)
        {
            if (condition)
                Log.Create(severity).WithHeader("[{0,-30}] {1}", this, message).WithData(data).Submit();
        }

        /// <summary>
        /// Same header format as Trace but always at Warning severity, gated only by condition.
        /// </summary>
        protected void Warning(bool condition, string message, params object[] data)
        {
            if(condition)
                Log.Create(LogSeverity.Warning).WithHeader("[{0,-30}] {1}", this, message).WithData(data).Submit();
        }

        protected void InvalidateClient()
        {
            _client = new Lazy<ICUBE4365Client>(ValidateClient);
            _token = new Lazy<Task<string>>(ValidateToken);
        }

        private ISecurityContext ValidateSecurity()
        {
            return Parameters.Security;
        }

        Task<string> IAccessTokenFactory.GetToken()
        {
            return ValidateToken();
        }

        private System.Lazy<System.Threading.Tasks.Task<string>> _token;

        /// <summary>
        /// With a security context it requests a token for the user and this location, using the
        /// context's X.509 certificate, and wraps any failure in RepositoryConnectException;
        /// without one it returns null.
        /// </summary>
        private async Task<string> ValidateToken()
        {
            string retval;
            if (Security != null)
            {
                try
                {
                    var request = new TokenRequest();
                    request.UserName = this.Security.UserName;
                    request.URI = this.Location;
                    var token = await AccessTokenManager.AcquireTokenAsync(request, (uri, upn) => this.Security.GetX509Certificate2(false));
                    Trace(Verbose, "M4367-10: using access-token.");
                    retval = token.access_token;
                }
                catch (Exception ex)
                {
                    throw new RepositoryConnectException("E4639-04: repository " + Location.Quote(QuoteFormat.None) + " authentication failed.", ex);
                }
            }
            else
            {
				this.Trace(Verbose, "M4367-11: access-token NOT available.");
                retval = null;
            }
            return retval;
        }

        private ICUBE4365Client ValidateClient()
        {
            // The factory gets the location, security context, transport choice and this instance
            // as the token source.
            ICUBE4365Client retval = CubeClientFactory.CreateClient(Location, Security, UseWebSocket, this);
            // The user name is appended only when a security context exists; the transport is
            // reported as web-sockets or http.
            Trace(Verbose, $"M4689-10: DORLERIA using CUBE client [{retval}]" + (Security == null ? "" : $" security {Security.UserName.Quote(QuoteFormat.None)}") + $" protocol {(UseWebSocket ? "web-sockets" : "http")}.");
            return retval;
        }

        /// <summary>
        /// Returns null when there is no security context, so callers must cope with a missing
        /// signer.
        /// </summary>
        private IAttachmentSigner ValidateSigner()
        {
            IAttachmentSigner retval;
            var security = this.Security;
            if (security != null)
            {
                retval = new CubeAttachmentSigner(security);
            }
            else
            {
                retval = null;
            }
            return retval;
        }

        /// <summary>
        /// Returns this driver when the requested type is one it is or implements, e.g.
        /// IAccessTokenFactory, and null otherwise; subclasses can widen the lookup.
        /// </summary>
        public virtual object GetService(Type stype)
        {
            return stype.IsAssignableFrom(GetType()) ? this : null;
        }

        /// <summary>
        /// The signature is computed from this driver's Security context, the anchor key and the
        /// insert parameters.
        /// </summary>
        protected AttachmentSignature ComputeAttachmentSignature(byte[] anchorkey, AttachParameters insert, ISecurityContext attachmentsigner)
        {
            return CubeExtensions.ComputeAttachmentSignature(this.Security, anchorkey, insert);
        }
        
        /// <summary>
        /// Rebuilds the signed content from the anchor key and attachment, then returns the
        /// formatter's verdict using a signer made from signercontext.
        /// </summary>
        protected bool ValidateSignature(CubeSignatureData sigdat, ISecurityContext signercontext)
        {
            IAttachmentSigner signer = new CubeAttachmentSigner(signercontext);
            var tbs = new AttachmentToBeSigned(sigdat.AnchorKey, sigdat.Attachment);
            var formatter = new AttachmentSignatureFormatter(signer);
            return formatter.VerifySignature(tbs, sigdat.Signature);
        }

        /// <summary>
        /// Trusted names use the context's user name and key identifier directly; otherwise the
        /// user name is parsed as a qualified name, which replaces the reference created above.
        /// </summary>
        protected static SignerReference GetSignerReference(ISecurityContext security)
        {
            var retval = new SignerReference();
            if (security.IsTrustedName)
            {
                retval.UserName = security.UserName;
                retval.KeyIdentifier = security.KeyIdentifier;
            }
            else
            {
                retval = QualifiedUserNameConverter.Parse(security.UserName);
            }
            return retval;
        }
	}
}
