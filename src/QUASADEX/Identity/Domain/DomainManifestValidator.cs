#region Imports
using System.Linq;

using Common;

using QUASADEX.Attributes;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Identifiers;
using QUASADEX.Exceptions;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Converter;
using QUASADEX.Interfaces.Identity;
using QUASADEX.Platform;
using QUASADEX.StereoTypes;
using QUASADEX.StereoTypes.Trust;
using QUASADEX.Trust;
using QUASADEX.Trust.Statements;
using QUASADEX.Trust.Scopes;

#endregion Imports

namespace QUASADEX.Identity.Domain
	{
	/// <summary>
	/// Encapsulates validation of a collection of identity elements.
	/// </summary>
	internal class DomainManifestValidator
		{
		#region Properties
		public	string		DomainName		{ get; }					// the domain handle name						
		public IExecutionTarget Target		=> _ec.Target;
		#endregion Properties

		#region Constructor
		// Constructor
		public DomainManifestValidator(IExecutionContext ec, string domainname, ITrustCollection trust)
			{
			_ec			= ec;
			_trust		= trust;
			DomainName	= domainname;
			}
		#endregion Constructor

		#region Public Methods
		/// <summary>
		/// Resolve the domain trust-list of a manifest.
		/// </summary>
		/// <param name="pr">The manifest publication record.</param>
		/// <param name="resolvesigners">A flag indicated whether signers should be resolved or just all assumed valid.</param>
		/// <returns>A {ResolutionStatement} </returns>
        /// <exception cref="SignerUntrustedException">E2391-11: the domain manifest was not accepted.</exception>
		public ResolutionStatement ValidateManifest(IReadOnlyPublicationRecord pr, bool resolvesigners)
			{
			// Without resolution, signers are checked one by one as operators of this domain, not
			// via the manifest signing rule.
			if (!resolvesigners)
                {
	            return ValidateWithNoLookup(pr);
                }

			var rso = Target.QualifyTrust(pr, new DomainManifestSigning(DomainName));

            // Only an accepted resolution is returned; any other outcome is thrown as untrusted.
            if (!rso.IsAccepted())
            {
	            {
					throw new SignerUntrustedException("E2391-11: domain " + DomainName.Quote() + " manifest was not accepted [" + rso + "].");
	            }
            }

			return rso;
			}

		#endregion Public Methods

		#region Private Methods
		//	validator that doesn't do signer lookups / resolution.
		//	looks at each signer and qualifies in order of occurrence..
        private ResolutionStatement ValidateWithNoLookup(IReadOnlyPublicationRecord pr)
        {
	        // Signers are tried in the order the publication lists them; the first one accepted as
	        // operator wins.
	        var jobs = pr.GetSignerStatements(_ec);

	        ResolutionStatement rso = null;

			foreach (var signer in jobs)
				{
				// Determine whether the character signing the identity is authorized to publish when operating on the proposed domain
				var find	= new IdentityLookupCommand { Argument = signer.Signer };
				// A signer that is not a known identity is skipped, not treated as a rejection.
				var pass 	= Target.Execute(find) as IPrincipalHandle;

				// test that the signer is destined to be the operator of the manifest that is being analyzed (no agency)
				if (null != pass)
					{
	                rso = Target.QualifyTrust(pass, new IsOperatorOf(DomainName), _trust);

	                // A rejection is kept in rso but the loop goes on, so the result is the last
	                // signer's verdict unless one is accepted.
	                if (rso.IsAccepted())
		                {
		                break;
		                }
				}
            }

	        // No signers, or none that resolved to an identity, yields a reject statement rather
	        // than null.
	        rso = rso ?? new RejectStatement(this);		// from this jobs lookup statement player's point of view

			return rso;
        }
		#endregion Private Methods

		#region Private Fields
		// Private Fields
		private	readonly	IExecutionContext		_ec;		// ec reference to use in the lookups
		private readonly ITrustCollection	_trust;		// trust collection reference to look for the value in
		#endregion Private Fields
		}
	}
