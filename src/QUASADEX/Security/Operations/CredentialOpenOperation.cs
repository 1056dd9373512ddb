/*
 * Opens an authentication session and passes authentication data to its credential session. When
 * the node has no session key, a new session is created with the Hosting2109 method specifier;
 * otherwise the existing session is reopened by key for the actor. The result contains the session
 * key, the processed authentication data, the status code, the user indications, and an account
 * identity when one can be found. Failures are logged as warnings and rethrown with their stack
 * trace preserved. The journal is closed in the finally block whether Execute succeeds or fails.
 */
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Security;
using QUASADEX.Commands.Security.Credentials;
using QUASADEX.Diagnostics;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Operations;
using Common;
using Security;
using Security.Interfaces.Authentication;
using System;

namespace QUASADEX.Security.Operations
{
	internal class CredentialOpenOperation : StandardOperation
	{
		private readonly Lazy<String> _requestedname;

		protected String RequestedName { get => _requestedname.Value; }
		protected Object Parameter { get => Node.Parameter; }
		protected String SessionKey { get => Node.SessionKey; }

		/// <summary>
		/// Read from the node on each access and passed unchanged to Process.
		/// </summary>
		private Object _adata { get => Node.AuthenticationData; }
		protected IAuthenticationManager Manager { get => EC.Target.GetAuthenticationManager(); }
		protected CredentialOpenCommand Node { get; private set; }
		/// <summary>
		/// Evaluated once, when the instance is constructed, so turning the trace flag on later
		/// does not affect an existing operation.
		/// </summary>
		protected Boolean Verbose = ClassTrace.IsTraceEnabled(typeof(CredentialOpenOperationTraceFlag));

		#region Constructors

		public CredentialOpenOperation(IExecutionContext ec, OperationJournalWriter journal = null)
			: base(ec, journal)
		{
			_requestedname = new Lazy<String>(() => Node.RequestedName);
		}

		#endregion Constructors
		#region Properties

		protected override Boolean ShowWarnings { get => true; }

		#endregion Properties
		#region Methods

		protected void Trace(String message)
		{
			Log.Debug("[{0,-30}] {1}", this, message);
		}

		public CredentialOpenOperation WithNode(CredentialOpenCommand node)
		{
			Node = node;
			return this;
		}

		public CredentialOpenResult Execute()
		{
			var result = new CredentialOpenResult();
			var visualize = Verbose;
			var debugmessage = Log.CreateDebug().WithHeader("M2111-23: open credential");

			CreateJournal();

			try
			{
				var session = default(IAuthenticationSession);

				if (SessionKey == null)
				{
					Journal.WriteEmptyElement("CreateNewSession");

					var descriptor = new AuthenticationMethodDescriptor()
					{
						MethodSpecifier = new Hosting2109AuthenticationMethodSpecifier()
					};

					session = Manager.Open(descriptor, Target);
				}
				else
				{
					Journal.Write("OpenSession", SessionKey);

					session = Manager.Open(SessionKey, Target, Actor);
				}

				// The credential session is taken from the opened session and carries the rest of
				// the exchange: the requested name, service and device are set first, then the
				// data is processed.
				session.GetService(out IAuthenticationCredentialSession credsession);

				credsession.SetRequestedName(RequestedName, Node.ServiceName, Node.DeviceCID);

				// A session without a key throws. The catch block then logs and rethrows this like
				// any other failure.
				result.SessionKey = session.SessionKey ?? throw new Exception($"E2109-32: missing session-key in driver.");
				result.AuthenticationData = credsession.Process(_adata, Parameter);
				result.Code = credsession.StatusCode;
				result.UserIndications = credsession.UserIndications;

				// The identity comes from the principal handle when the session provides one.
				// Otherwise it is built from the authenticated name, and if neither is available
				// it stays unset.
				if (credsession.TryGetService<IPrincipalHandle>(out var principal))
					result.AccountIdentity = principal.GetIdentityReference();
				else if (((IAuthenticationSession)credsession).AuthenticatedName != null)
					result.AccountIdentity = new IdentityReference(((IAuthenticationSession)credsession).AuthenticatedName);

				Journal.Write("Result", result);

				debugmessage = debugmessage.WithHeader($"M2111-23: credential open {result.Code}:")
					.WithFormattedData(new { result.Code, Type = credsession.GetType().Name, Indications = result.UserIndications.ToSeparatorList(", "), result.AccountIdentity });
			}
			catch (Exception E)
			{
				// Because ShowWarnings is overridden to true, every failure is shown, regardless
				// of Verbose.
				visualize = ShowWarnings;
				debugmessage = debugmessage.WithSeverity(LogSeverity.Warning)
					.WithHeader($"W2111-09: credential open error [{E.GetType().Name}]")
					.WithExceptionData(E);
				throw E.PreserveStackTrace();
			}
			finally
			{
				EndJournal(debugmessage, visualize);
			}

			return result;
		}

		#endregion Methods
	}
}
