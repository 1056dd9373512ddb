using System.Linq;

using QUASADEX.Catalog;
using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Publication;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.StereoTypes;
using QUASADEX.StereoTypes.Trust;
using QUASADEX.Trust;

using Common;
using Security;

namespace QUASADEX.Operations.Domain
{
	/// <summary>
	/// locates a domain manifest from the relevant catalogs.
	/// </summary>
	internal class DomainManifestSearchOperation : DomainSearchOperation
	{
		#region private fields
		private ITrustCollection _trust;

		#endregion

		#region public properties

		/// <summary>
		/// gets the kind of search.
		/// </summary>
		public override string Kind { get { return "domain-manifest"; } }

		#endregion

		#region private properties

		/// <summary>
		/// gets the current trust.
		/// </summary>
		protected ITrustCollection Trust
		{
			// The identity manager's trust is used only until WithTrust supplies a non null
			// collection, and it is looked up again on every access.
			get { return _trust ?? Target.GetIdentityManager().Trust; }
		}
		#endregion

		#region constructors

		/// <summary>
		/// constructs the operation.
		/// </summary>
		/// <param name="ec">the execution context.</param>
		/// <param name="journal">the journal writer.</param>
		public DomainManifestSearchOperation(IExecutionContext ec, OperationJournalWriter journal = null) : base(ec, journal)
		{
		}
		#endregion

		#region public methods

		/// <summary>
		/// sets the trust.
		/// </summary>
		/// <param name="trust">the trust collection.</param>
		/// <returns>the operation.</returns>
		public DomainManifestSearchOperation WithTrust(ITrustCollection trust)
		{
			_trust = trust;
			return this;
		}
		#endregion

		#region protected methods

		protected override IQualifier GetSearchQualifier(DomainSpecifier domspec)
		{
			// A null kind is passed, while the trust list search passes its Kind, so the two
			// searches build different qualifiers from the same specifier.
			return DomainConverter.ConvertDomainSpecifierToQualifier(EC, domspec, null);
		}

		protected override bool QualifyDocument(PublicationDescriptor desc)
		{
			// A document is accepted when any of its stereo type elements is a domain manifest.
			return desc.Items.OfType<StereoTypeElement>()
				.Where(e => e.Status is DomainManifestStereoType)
				.Any();
		}

		protected override TrustStatement QualifyTrust(IExecutionContext ec, TrustStatement statement)
		{
			// The signer requirement is bound to the validated lower case domain name, so only a
			// signer for that domain can produce an accept.
			var signer = new DomainManifestSigning(DomainName);
			return Target.QualifyTrust(statement, signer, Trust);
		}
		#endregion
	}
}
