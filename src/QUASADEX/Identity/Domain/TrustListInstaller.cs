#region Imports
using System;
using System.Collections.Generic;
using System.Linq;

using QUASADEX.Commands;
using QUASADEX.Commands.Identifiers;
using QUASADEX.Commands.Publication;
using QUASADEX.Commands.Trust;

using QUASADEX.Exceptions;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Identity;
using QUASADEX.Interfaces.Converter;

using QUASADEX.Trust;
using QUASADEX.Trust.Scopes;
using QUASADEX.Trust.Statements;

using QUASADEX.StereoTypes;
using QUASADEX.StereoTypes.Trust;

using QUASADEX.Diagnostics;

using Common;

#endregion Imports

namespace QUASADEX.Identity.Domain
{
    /// <summary>
    /// This class is a convienience class encapsulating the logic and methods needed to process a new trust list.
    /// </summary>
    /// <remarks>When merging a trust-list to a domain the two relevant properties are <see cref="TrustListInstaller.Target"  /> and <see cref="TrustListInstaller.Domain" />.  The execution target runs the operation;
    /// the domain handle tells who and where to do the merge to.</remarks>
    internal class TrustListInstaller
    {
        #region Public properties

        // Public properties
        public readonly IDomainHandle Domain;			// Domain that we are working in.

        public readonly IExecutionTarget Target;

        protected ITrustStatementConverter TrustStatementConverter => ObjectFactory.GetService<ITrustStatementConverter>();

        #endregion Public properties

        #region Constructor
        // Constructor
		/// <summary>
		/// Initializes a new instance of the <see cref="TrustListInstaller"/> class.
		/// </summary>
		/// <param name="target">The execution target to work in.</param>
		/// <param name="domain">The domain to work in.</param>
		public TrustListInstaller(IExecutionTarget target, IDomainHandle domain)
		{
			Target	= target;
			Domain	= domain;
		}
		#endregion Constructor

		#region Object overrides
		/// <summary>
		/// Creates a <see cref="T:System.String"></see> that represents the current <see cref="T:System.Object"></see>.
		/// </summary>
		/// <returns>
		/// A <see cref="T:System.String"></see> that represents the current <see cref="T:System.Object"></see>.
		/// </returns>
		public override string ToString()
			{
			return GetType().Name;
			}
		#endregion Object overrides

		#region Public TrustListWorker Methods
		// Public TrustListInstaller Methods
		/// <summary>
		/// Installs a trust-list {publication manifest}: checks that the publication is a trust-list, qualifies it
		/// against the trust-list signer, extracts its explicit trust statement and imports it into the domain.
		/// </summary>
		/// <param name="pr">The publication record.</param>
        /// <exception cref="ArgumentException">E2166-01: TRUST manifest is not a trust-list</exception>
        /// <exception cref="TrustListSignerUntrustedException">
		/// E2162-11: none of the signers of the publication was accepted as a trust-list signer.
        /// </exception>
		public void ProcessTrustList(IReadOnlyPublicationRecord pr)
		{
            // validate that this is a trust list


            if (!pr.Items.OfType<StereoTypeElement>().Where(u => u.Status is TrustListPublicationKind).Any())
            {
                throw new ArgumentException("E2166-01: TRUST manifest is not a trust-list.");
            }

            // require authenticity from the manifest

            ResolutionStatement result;
            // The home domain uses the default signer and a global scope; every other domain is
            // scoped to its own name.
            var domain = Domain.Name == "home-domain.example";
            var trustListSigner	= !domain	? new TrustListSigner(Domain.Name)
										    : new TrustListSigner();

		    var qualCommand = new TrustQualifyCommand(pr, trustListSigner);

			// Runs with domain waiting off, so qualifying cannot block on a domain whose trust
			// list is still being installed.
			using (Target.CreateContext(new ExecutionOptions { NoDomainWait = true }))
                {
                Target.ExecuteExtract(qualCommand, out result);										// same invocation as the TrustListManifestHandler uses.	
                }

            // Only an explicit accept lets the trust list be imported; any other statement stops
            // the install.
            if (!(result is AcceptStatement))
            { 
                // if the trust-list signer rejects the publication as un-authorized then reject the incoming trust list.
                string msg = $"E2162-11: trust-list installer has not accepted publication [{pr}], because none of the signers ({pr.GetSignerNames().ToSeparatorList()}) was accepted as a trust-list signer.";
                throw new TrustListSignerUntrustedException(msg);
            }

            // The scope decides where the statements apply: domain-wide for named domains, global
            // for the home domain.
            var at			= !domain ? new DomainTrustScope(Domain.Name) as ITrustScope
						    	 : new GlobalTrustScope() as ITrustScope;
            // Statements are extracted only after the signer is accepted, so nothing from an
            // unqualified list is imported.
            var trustlist	= TrustStatementConverter.ExtractExplicitTrustStatement(null, pr, at);

            // Assemble and execute a trust statement that resolves Trust on a manifest. If we got here, the manifest is Authentic.
            var cmd = new TrustImportCommand
            {
                Affected = Domain,
                Elements = new List<object> { trustlist }
            };

	        Target.Execute(cmd);
	        
	        // Output Debug log
		    if (ClassTrace.IsTraceEnabled(typeof(TrustInstallationTraceFlag)))
		    {
			    Log.Create(LogSeverity.Debug)
				    .WithSeverity(LogSeverity.Debug)
				    .WithHeader("[{0}] trust list extended:\n{1}", this, trustlist.GetElements().ToSeparatorList("\n"))
				    .Submit();
		    }
        }
        #endregion Public TrustListWorker Methods
    }
}
