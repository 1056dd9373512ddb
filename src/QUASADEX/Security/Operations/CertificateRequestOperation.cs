/*
 * Builds and runs a certificate request for a subscriber name. The fluent With* methods store raw
 * arguments, and Execute resolves them in a set order: subscriber name, host identity, authority,
 * local key store, connector, authority principal and protocol. It then runs the protocol through
 * a CertificateClientRequestHandle. Several values are resolved lazily by properties that cache
 * into private fields, so the first read does the conversion or lookup and later reads reuse it.
 * When the caller gives no authority, it is found from an asset lookup or an identity-locator
 * search keyed by the subscriber name.
 */
using System;
using System.Linq;
using QUASADEX.Commands;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Identity.Locators;
using QUASADEX.Commands.Identifiers;
using QUASADEX.Commands.Security;
using QUASADEX.Exceptions;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Logging;
using QUASADEX.Security;
using QUASADEX.Security.Connectors;
using QUASADEX.Serialization;
using Common;
using Security;
using Security.Authentication;
using Security.Interfaces;

namespace QUASADEX.Security.Operations
{
	internal class CertificateRequestOperation : AuthorityOperationBase
	{
		private object _authority;
		private object _keystore;
		private KeyStoreSpecifier _storekind;
		private ISecurityProtocolTerminal _protocol;
		private string _requestedname;
		private IdentityLocatorCollection _locators;
		private IPrincipalHandle _host;
		private IKeyStoreHandle _local;
		private IAuthorityConnector _connector;
		private HostedIdentityLocator _selectedlocator;
		private string _requestedclass;

		/// <summary>
		/// Holds unconverted caller arguments; conversion happens later in the Validate methods,
		/// not in the With* setters.
		/// </summary>
		protected readonly Parameters P = new Parameters();
		/// <summary>
		/// Reading Authority or LC can trigger identity lookups and throw, because both delegate to
		/// validating methods.
		/// </summary>
		protected object Authority => ValidateAuthorityArgument();
		protected IdentityLocatorCollection LC => ValidateLocators();
		/// <summary>
		/// Evaluated once per instance from the trace flag; Trace and Execute both read this value.
		/// </summary>
		protected bool Verbose = Common.ClassTrace.IsTraceEnabled(typeof(Diagnostics.CertificateRequestTraceFlag));
		public string RequestedClass => ValidateRequestedClass();
		public string RequestedName => ValidateRequestedName();
		public ISecurityPrincipal Host => _host;
		
		/// <summary>
		/// Connector, Local and Protocol return fields that stay null until the matching step in
		/// Execute assigns them.
		/// </summary>
		private IAuthorityConnector Connector => _connector;
		private IKeyStoreHandle Local => _local;
		private CertificateRequestActivationOptions _options;
		private ISecurityProtocolTerminal Protocol => _protocol;

		/// <summary>
		/// Reading Locator runs SelectLocator, which throws when no suitable hosted locator exists.
		/// </summary>
		protected HostedIdentityLocator Locator => SelectLocator();

		public CertificateRequestOperation(IExecutionContext ec)
			: base(ec, null)
		{
		}

		private void Trace(string format, params object[] args)
		{
			if (Verbose) Log.Debug("[" + this + "] " + format, args);
		}

		public CertificateRequestOperation WithSubscriberName(object argument)
		{
			P.SubscriberName = argument;
			return this;
		}

		/// <summary>
		/// Unlike the other setters, this converts immediately; a null argument leaves any earlier
		/// host unchanged.
		/// </summary>
		public CertificateRequestOperation WithHostIdentity(object argument)
		{
			if (argument != null)
			{
				_host = base.SecurityConverter.ConvertToPrincipalHandle(EC, argument);
			}
			return this;
		}

		public CertificateRequestOperation WithAuthority(object argument)
		{
			P.Authority = argument;
			return this;
		}

		/// <summary>
		/// kind may be null; when no keystore argument is given, CreateLocalKeyStoreForSubscriber
		/// substitutes a device key store.
		/// </summary>
		public CertificateRequestOperation WithKeyStore(object argument, KeyStoreSpecifier kind)
		{
			this._keystore = argument;
			this._storekind = kind;
			return this;
		}

		public CertificateRequestOperation WithActivationOptions(CertificateRequestActivationOptions argument)
		{
			this._options = argument;
			return this;
		}

		public CertificateRequestOperation WithRequestedClass(object argument)
		{
			P.RequestedClass = argument;
			return this;
		}

		public CertificateClientRequestHandle Execute()
		{
			CertificateClientRequestHandle result = null;
			
			// A local copy lets the catch widen verbosity with ShowWarnings without changing the
			// Verbose field.
			bool verbose = Verbose;
			// Starts at debug severity; each outcome below replaces it, and the last assigned
			// template is what EndJournal receives.
			ILogMessageTemplate template = Log.CreateDebug()
				.WithEventCode(this, "CertificateRequest")
				.WithHeader("E2130-05: certificate request ...")
				;

			CreateJournal();
			try
			{
				ValidateSubscriberName();
				ValidateHostIdentity();
				// Must run before ValidateConnector, which reads the _authority field directly
				// rather than through the Authority property.
				ValidateAuthorityArgument();
				// Must precede ValidateConnector and CreateProtocol, since the connector is
				// initialized with _local and the protocol is created from Local.
				CreateLocalKeyStoreForSubscriber();
				ValidateConnector();
				// Only the first authority the connector returns is used.
				var authorityprincipal = Connector.Authorities.FirstOrDefault();
				if (authorityprincipal == null) throw new InvalidOperationException($"E2160-02: certificate authority [{Connector}] did not return any certificates.");
				authorityprincipal = ValidateAuthorityPrincipal(authorityprincipal);
				CreateProtocol();

				// The handle is created only after every validation step succeeds; on failure an
				// exception leaves Execute instead of a result.
				result = new CertificateClientRequestHandle(EC.Target, Protocol);
				result.Connector = Connector;

				var request = Protocol.Start();
				result.RunProtocol(request);

				Journal.Write("Disposition", Protocol.Disposition);

				// Activation still returns the handle but logs a warning; ready logs success; any
				// other disposition throws.
				switch (Protocol.Disposition)
				{
					case SecurityProtocolDisposition.activation:
						template = template.WithSeverity(LogSeverity.Warning)
						.WithHeader("E2130-04: certificate request halted, activation required.");
						break;
					case SecurityProtocolDisposition.ready:
						template = template.WithSeverity(LogSeverity.Success)
							.WithEventCode(this, "CertificateRequest")
							.WithHeader("E2130-05: certificate created using protocol [{0}].", Protocol.Identifier.GetType().Name);
						break;
					default:
						// This plain Exception is caught just below and rethrown wrapped in
						// CertificateRequestException.
						throw new Exception("E2130-06: certificate request failed.");
				}
			}
			catch (Exception x)
			{
				verbose = verbose || ShowWarnings;
				template = template
					.WithSeverity(LogSeverity.Error)
					.WithHeader("E2157-36: certificate request was unsuccessful [" + x.GetType().Name + "]:")
					.WithExceptionData(x)
					;
				// Exceptions implementing IGeneralException propagate unchanged; all others are
				// wrapped with the original as the inner exception.
				if (x is IGeneralException) throw;
				throw new CertificateRequestException("E2157-36: certificate request failed.", x);
			}
			finally
			{
				// Runs on success and failure alike, so an error template set in the catch is what
				// gets journaled.
				EndJournal(template, verbose);
			}
			return result;
		}

		/// <summary>
		/// Converts and caches the subscriber name once; a null or whitespace result throws, while
		/// an unqualified name only produces a warning.
		/// </summary>
		private string ValidateRequestedName()
		{
			if (_requestedname == null)
			{
				string result;
				using (Journal.CreateBracket("ValidateRequestedName"))
				{
					result = ExpressionConverter.ConvertToString(EC, P.SubscriberName);

					if (string.IsNullOrWhiteSpace(result)) throw new CertificateArgumentException("E2211-07: certificate subscriber name required.");

					if (!NameValidation.IsQualifiedName(result))
					{
						Warning("W2211-10: unqualified name {0} accepted for certificate request.", result.Quote());
					}
					_requestedname = result;
				}
			}
			return _requestedname;
		}

		/// <summary>
		/// Runs IdentitySelectCommand for RequestedName and requires at least one
		/// HostedIdentityLocator among the results.
		/// </summary>
		private IdentityLocatorCollection ValidateLocators()
		{
			if (_locators == null)
			{
				Target.ExecuteExtract<IdentityLocatorCollection>(out _locators, new IdentitySelectCommand() { Argument = RequestedName });
				if (!_locators.Locators.OfType<HostedIdentityLocator>().Any())
				{
					throw new CertificateArgumentException("E2174-21: certificate subscriber name required, argument missing or invalid.");
				}
			}
			return _locators;
		}

		/// <summary>
		/// A caller-supplied authority is used as given and logged as unvalidated; otherwise the
		/// subscriber name must pass the email or host-name check before an authority is selected
		/// by name.
		/// </summary>
		private object ValidateAuthorityArgument()
		{
			if (_authority == null)
			{
				if (P.Authority == null)
				{
					if (NameValidation.ValidateEmailName(RequestedName) || NameValidation.ValidateHostName(RequestedName))
					{
						_authority = SelectAuthorityByName();
					}
					else
					{
						throw new SubscriberNameException("E2174-23: unsupported subscriber name " + RequestedName.Quote() + " [CertificateRequest].");
					}
				}
				else
				{
					_authority = P.Authority;
					Log.Restraint("W2578-23: operation [{0}] authority [{1}] user argument was not validated.", this, _authority);
				}
				Journal.Write("Authority", _authority);
			}
			return _authority;
		}

		/// <summary>
		/// Refreshes the principal when it is a handle. When a domain can be derived from the
		/// requested name, the principal must be accepted as authority of that domain; otherwise
		/// only a warning is logged.
		/// </summary>
		private ISecurityPrincipal ValidateAuthorityPrincipal(ISecurityPrincipal authorityprincipal)
		{
			(authorityprincipal as IPrincipalHandle)?.Refresh();

			if (DomainConverter.TryGetDomainName(RequestedName, out var requesteddomain))
			{
				if (!Target.QualifyTrust(
					authorityprincipal,
					new StereoTypes.Trust.IsAuthorityOf(requesteddomain))
					.IsAccepted())
				{
					throw new TrustArgumentException("E2578-27: domain " + requesteddomain.Quote() + " principal " + authorityprincipal.Name.Quote() + " was not accepted for certificate authority.");
				}
			}
			else
			{
				Warning("W2578-28: certificate authority principal [{0}] was not validated.", authorityprincipal);
			}

			return authorityprincipal;
		}

		private void ValidateHostIdentity()
		{
			if (Host != null)
			{
				Journal.Write("HostIdentity", Host);
			}
		}

		private void ValidateSubscriberName()
		{
			if (RequestedName == null)
			{
				throw new ArgumentException("E2174-20: missing [SubscriberName] parameter.");
			}
			Journal.Write("SubscriberName", RequestedName);
		}

		/// <summary>
		/// Builds the connector from the host actor, the computed parameters and the resolved
		/// authority, then initializes it with the local key store and activation options. The
		/// options are null if WithActivationOptions was never called.
		/// </summary>
		private void ValidateConnector()
		{
			_connector = (new AuthorityConnectorFactory(EC, this.Journal))
				.WithActor(Host)
				.WithConnectorParameters(ValidateConnectorParameters())
				.WithAuthority(_authority)
				.Execute();
			Journal.Write("Connector", _connector);

			_connector.Initialize(_local, _options, EC);
		}

		/// <summary>
		/// A null P.RequestedClass yields null, and since null is not cached, the check repeats on
		/// each read.
		/// </summary>
		private string ValidateRequestedClass()
		{
			return _requestedclass = _requestedclass ?? (P.RequestedClass == null ? null : ExpressionConverter.ConvertToString(EC, P.RequestedClass));
		}

		private AuthorityConnectorParameters ValidateConnectorParameters()
		{
			AuthorityConnectorParameters result = new AuthorityConnectorParameters();
			result.RequestedName = RequestedName;
			// The realm is set only when the caller gave no authority; reading Locator here can
			// throw through SelectLocator.
			if (P.Authority == null)
			{
				if (Locator != null)
				{
					result.Realm = Locator.HostingDomain.Name;
				}
			}
			return result;
		}

		private void CreateProtocol()
		{
			// The protocol comes from the local key store's IKeyStoreAuthentication service, so
			// Local must already be set.
			_protocol = ((IServiceProvider)Local).GetService<IKeyStoreAuthentication>().CreateAnonymousProtocol(RequestedName);
			if (RequestedClass != null)
			{
				_protocol.SetParameter("RequestedClass", RequestedClass);
			}
		}

		private void CreateLocalKeyStoreForSubscriber()
		{
			if (_keystore != null)
			{
				_local = SecurityConverter.ConvertToKeyStoreHandle(EC, _keystore);
			}
			else
			{
				_storekind = _storekind ?? new DeviceKeyStoreSpecifier();
				_local = (IKeyStoreHandle)
					EC.Target.Execute(
						new KeyStoreOpenCommand(RequestedName, _storekind)
						);
			}
			Journal.Write("LocalKeyStore", _local);
		}

		/// <summary>
		/// Takes the first hosted locator and throws if it lacks authority service; later locators
		/// are not tried.
		/// </summary>
		private HostedIdentityLocator SelectLocator()
		{
			if ((_selectedlocator == null) && (LC != null))
			{
				var hlc = LC.Locators.OfType<HostedIdentityLocator>().FirstOrDefault();
				if (hlc == null) throw new InvalidOperationException("E2175-12: certificate identity selection did not yield a suitable result.");
				if (!IsAuthorityServiceSupported(hlc))
				{
					throw new NotSupportedException("E2438-11: certificate identity authority service was not supported by domain " + hlc.HostingDomain.Name.Quote() + ".");
				}
				_selectedlocator = hlc;
			}
			return _selectedlocator;
		}

		private bool IsAuthorityServiceSupported(HostedIdentityLocator argument)
		{
			// True when any service has both an AuthorityServiceSpecifier and at least one
			// endpoint.
			return argument.Services.Where(s => s.Specifiers.OfType<AuthorityServiceSpecifier>().Any() && s.EndPoints.Any()).Any();
		}

		private object SelectAuthorityByName()
		{
			object result;
			var selector = IdentityConverter.ConvertToSelector(RequestedName);
			// An asset lookup is tried first; the locator search runs only if that lookup reports
			// nothing.
			if (TryQueryAssetForAuthorityName(selector, out result))
			{
				Journal.Write("AuthorityFromAsset", result);
			}
			else
			{
				result = SelectAuthorityBySelector(selector);
				Journal.Write("AuthorityBySelector", result);
			}
			return result;
		}

		private object SelectAuthorityBySelector(IdentitySelector selector)
		{
			// Reading LC here may run the identity selection for the first time.
			if ((LC.Locators == null) || (!LC.Locators.Any()))
			{
				throw new AuthorityNotFoundException("E2174-24: no identity locator(s) found for subscriber name " + RequestedName.Quote() + ".");
			}

			object result = IdentityConverter.SelectServiceLocator(this.EC, LC, typeof(AuthorityServiceSpecifier));
			Journal.Write("SelectorResult", result);

			return result;
		}

		protected class Parameters
		{
			public object Authority;
			public object SubscriberName;
			public object RequestedClass;

			public Parameters()
			{

			}
		}
	}
}
