/*
 * Sets up a hosted principal from a key store. Setup looks for a certificate whose UPN equals the
 * requested name and opens a principal handle from it. If none matches, a qualified name goes
 * through automatic enrollment by certificate request, and any other name gets a self-signed
 * certificate. Each step is written to the operation journal, which EndJournal closes with a
 * footer whose header, severity and visibility reflect the outcome.
 */
using System;
using System.Security;
using QUASADEX.Catalog;
using QUASADEX.Commands.Security;
using QUASADEX.Diagnostics;
using QUASADEX.Extensions;
using QUASADEX.Exceptions;
using QUASADEX.Interfaces;
using QUASADEX.Identity;
using QUASADEX.Security;

using Common;
using Security;
using QUASADEX.Handles;

namespace QUASADEX.Operations
{
	/// <summary>
	/// the hosted principal manager.
	/// </summary>
	internal class HostedPrincipalSetupOperation : StandardOperation
	{
		#region protected properties

		/// <summary>
		/// gets a value that indicates that the show verbose messages should be emitted.
		/// </summary>
		protected override bool ShowVerbose
		{
			// Verbose output is also switched on by this class's own trace flag, even when the
			// base setting is off.
			get { return base.ShowVerbose || ClassTrace.IsTraceEnabled(typeof(HostedPrincipalSetupTraceFlag)); }
		}
		#endregion

		#region constructors

		/// <summary>
		/// constructs the facility.
		/// </summary>
		/// <param name="ec">the execution context.</param>
		public HostedPrincipalSetupOperation(IExecutionContext ec) : base(ec)
		{
		}
		#endregion

		#region public methods

		/// <summary>
		/// performs the principal key load to verify.
		/// </summary>
		/// <param name="host">the host.</param>
		/// <param name="name">the name.</param>
		/// <param name="caller">the caller.</param>
		/// <param name="store">the store.</param>
		/// <returns>the status.</returns>
		public ISecurityPrincipal Setup(ISecurityPrincipal host, string name, object caller, IKeyStoreHandle store)
		{
			ISecurityPrincipal principal;
			ICertificate certificate = null;
			// Starts from the verbose setting and is forced to true on failure, so a failed setup
			// always shows its journal.
			var visible = ShowVerbose;
			var footer = Log.CreateDebug()
				.WithHeader("M2211-03: hosted principal setup ...");
			// The journal has to exist before the Journal.Write calls below.
			CreateJournal();
			try
			{
				Journal.Write("Host", host);
				if (caller != null)
				{
					Journal.Write("Caller", caller);
				}
				// Takes the first certificate whose UPN equals name exactly. It is validated
				// against the store before it is chosen, and an exception from Validate goes to
				// the catch below instead of trying the next certificate.
				foreach (var c in store.GetCertificates())
				{
					if (c.UPN == name)
					{
						c.Validate(store);
						certificate = c;
						break;
					}
				}
				if (certificate == null)
				{
					if (NameValidation.IsQualifiedName(name))
					{
						Journal.Write("Action", "Enroll");
						// An enrolled principal is waited on until it is fresh; a self-signed one
						// is not.
						principal = AutomaticEnrollment(store, host, name);
						CheckPrincipalStatus(principal);
					}
					else
					{
						principal = SelfSignedCreate(store, host, name);
					}
				}
				else
				{
					Journal.Write("Action", "Open");
					principal = new IdentityFactory(EC, Journal).CreatePrincipalHandle(store, certificate);
				}
				Journal.Write("Result", principal);
				footer = footer.WithHeader("M2211-03: hosted principal {0} setup completed.", name.Quote());
			}
			catch (Exception e)
			{
				visible = true;
				footer = footer.WithSeverity(LogSeverity.Error)
					.WithHeader("E2211-04: hosted principal setup failed [" + e.GetType().Name + "]:")
					.WithExceptionData(e);
				// Every failure, including enrollment errors, leaves as an ApplicationException
				// with the original as its inner exception. The footer still carries the original
				// exception data.
				throw new ApplicationException("E2211-04: hosted principal setup failed.", e);
			}
			finally
			{
				// Runs on success and on failure, so the journal is always ended with the final
				// footer.
				EndJournal(footer, visible);
			}
			return principal;
		}
		#endregion

		#region private method

		/// <summary>
		/// performs automatic enrollment.
		/// </summary>
		/// <param name="store">the store.</param>
		/// <param name="host">the host.</param>
		/// <param name="name">the name.</param>
		/// <returns>the principal.</returns>
		private ISecurityPrincipal AutomaticEnrollment(IKeyStoreHandle store, ISecurityPrincipal host, string name)
		{
			// A null or empty name is rejected before any request command is built.
			if (string.IsNullOrEmpty(name))
			{
				throw new ArgumentException("E2164-27: missing [SubscriberName] argument.");
			}
			var cmd = new CertificateRequestCommand();
			cmd.SubscriberName = name;
			cmd.KeyStore = store;
			cmd.HostIdentity = host;
			cmd.RequestedClass = "primary";
			Target.ExecuteExtract(out CertificateClientRequestHandle req, cmd);
			var state = req.GetObjectState();
			// Only a completed request gives a principal. The activation state fails with a
			// message naming the host when one was given, and every other state fails with its
			// state name.
			switch (state)
			{
				case ObjectState.completed:
					return req.NewPrincipal;
				case ObjectState.activation:
					throw new AutomaticEnrollmentException("E2128-19: certificate request requires activation;\n" +
						"- automatic enrollment requires a trusted key store manager identity;\n" +
						"- request for " + name.Quote() + (host != null ? " using host [" + host + "]" : null) + " fails.");

				default:
					throw new AutomaticEnrollmentException("E2128-20: certificate request is not ready, " +
						"but in " + state + " state; automatic enrollment fails.");
			}
		}

		/// <summary>
		/// creates a self signing certificate.
		/// </summary>
		/// <param name="keystore">the key store.</param>
		/// <param name="host">the host.</param>
		/// <param name="name">the name.</param>
		/// <returns>the command.</returns>
		private ISecurityPrincipal SelfSignedCreate(IKeyStoreHandle keystore, ISecurityPrincipal host, string name)
		{
			var selfsigned = Target.ExecuteExtract<ISecurityPrincipal>(
				new KeyStoreCreateSelfSignedCertificateCommand { KeyStore = keystore, PrimaryName = name });
			// The new certificate signs its own freshness statement, because signer and subject
			// are the same principal.
			Target.Execute(new AuthorityFreshnessSignCommand { Signer = selfsigned, Subject = selfsigned });
			return selfsigned;
		}

		/// <summary>
		/// enforces that the principal is updated.
		/// </summary>
		/// <param name="argument">the principal</param>
		private void CheckPrincipalStatus(ISecurityPrincipal argument)
		{
			if (argument is IPrincipalHandle principal)
			{
				var now = DateTime.UtcNow;
				// Polls until the handle is fresh or ten seconds have passed since the start. For
				// example, a handle that stays stale gets a reset refresh and a one-second sleep
				// each round, roughly ten rounds in all, and is then returned without an error.
				// Principals that are not principal handles are not checked.
				while (!principal.IsFresh && DateTime.UtcNow < now.AddSeconds(10))
				{
					Log.Debug("W3136-05: hosted principal [" + argument + "] was not fresh ...");
					principal.Refresh(PrincipalRefreshOption.Reset);
					System.Threading.Thread.Sleep(1000);
				}
			}
		}
		#endregion
	}
}
