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
	/// locates a trust list from the relevant catalogs.
	/// </summary>
	internal class DomainTrustListSearchOperation : DomainSearchOperation
	{
		#region public properties

		/// <summary>
		/// gets the kind of search.
		/// </summary>
		public override string Kind { get { return "trust-list"; } }

		#endregion

		#region constructors

		/// <summary>
		/// constructs the operation.
		/// </summary>
		/// <param name="ec">the execution context.</param>
		/// <param name="journal">the journal writer.</param>
		public DomainTrustListSearchOperation(IExecutionContext ec, OperationJournalWriter journal) : base(ec, journal)
		{
		}
		#endregion
		#region protected methods

		/// <summary>
		/// gets the relevant search qualifier from the given domain specifier.
		/// </summary>
		/// <param name="domspec">the domain specifier.</param>
		/// <returns>the search qualifier.</returns>
		protected override IQualifier GetSearchQualifier(DomainSpecifier domspec)
		{
			// Passing Kind narrows the qualifier to trust list publications.
			return DomainConverter.ConvertDomainSpecifierToQualifier(EC, domspec, Kind);
		}

		/// <summary>
		/// qualifies the given document.
		/// </summary>
		/// <param name="desc">the document.</param>
		/// <returns>a value that indicates whether it was accepted.</returns>
		protected override bool QualifyDocument(PublicationDescriptor desc)
		{
			// A document is accepted when any of its stereo type elements marks a trust list
			// publication.
			return desc.Items.OfType<StereoTypeElement>()
				.Where(e => e.Status is TrustListPublicationKind)
				.Any();
			//<==
		}

		/// <summary>
		/// qualfiies the given trust statement.
		/// </summary>
		/// <param name="ec">the execution context.</param>
		/// <param name="trust">the trust.</param>
		/// <returns>the enhanced statement.</returns>
		protected override TrustStatement QualifyTrust(IExecutionContext ec, TrustStatement trust)
		{
			// The policy comes from the execution context, not from a configurable trust
			// collection as in the manifest search.
			return EC.QualifyTrust(null, trust, new TrustListSigner(DomainName));
		}
		#endregion
	}
}
