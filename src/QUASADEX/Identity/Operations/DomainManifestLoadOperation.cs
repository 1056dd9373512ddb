/*
 * Loads a domain through a domain manager, driven by a command node. The node's name becomes the
 * domain specifier. Its arguments are converted once into publication records, and the first trust
 * list and the first manifest among them are picked by stereotype. These three values are gathered
 * into one cached DomainLoadParameters, which Execute passes to the manager's Load before
 * returning the handle. WithNode and WithManager must be called before Execute, because Node and
 * Manager are read without a null check.
 */
using System;
using System.Linq;
using QUASADEX.Commands.Identity;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Identity;
using QUASADEX.Operations;
using QUASADEX.StereoTypes;
using Common;

namespace QUASADEX.Identity.Operations
{
	internal class DomainManifestLoadOperation
		: StandardOperation
	{
		private DomainLoadParameters _dlp;
		private IReadOnlyPublicationRecord[] _prs;

		protected DomainManifestLoadCommand Node { get; private set; }

		protected IDomainManager Manager { get; private set; }

		protected IReadOnlyPublicationRecord[] Arguments => ValidateArguments();

		public DomainManifestLoadOperation(IExecutionContext ec, OperationJournalWriter journal = default)
			: base(ec, journal)
		{
		}

		public DomainManifestLoadOperation WithManager(IDomainManager manager)
		{
			Manager = manager;
			return this;
		}

		public DomainManifestLoadOperation WithNode(DomainManifestLoadCommand node)
		{
			Node = node;
			return this;
		}

		public IDomainHandle Execute()
		{
			IDomainHandle _handle;

			try
			{
				_handle = Manager.Load(EC, ValidateDomainLoadParameters());
			}
			finally
			{
			}

			return _handle;
		}

		private IReadOnlyPublicationRecord[] ValidateArguments()
		{
			// Conversion runs only on the first read. Later reads of Arguments return the cached
			// array, so the trust-list scan and the manifest scan work on the same records.
			_prs = _prs ?? Node.Arguments.Select(e => PublicationConverter.ConvertToPublicationRecord(EC, e, Actor)).ToArray();

			return _prs;
		}

		private DomainLoadParameters ValidateDomainLoadParameters()
		{
			if (_dlp == default(DomainLoadParameters))
			{
				// The initializer runs top to bottom, so the trust list is looked up before the
				// manifest. When neither is among the arguments, the trust-list lookup is the one
				// that throws.
				_dlp =
					new DomainLoadParameters
					{
						Name = ValidateSpecifier(),
						TrustList = ValidateTrustList(),
						Manifest = ValidateManifest()
					};
			}

			return _dlp;
		}

		private DomainSpecifier ValidateSpecifier()
		{
			return
				DomainConverter
				.ConvertToDomainSpecifier(EC, Node.Name);
		}

		private IReadOnlyPublicationRecord ValidateManifest()
		{
			return
				Arguments
				.Where
				(
					e =>
					e
					.GetStereoTypes()
					.OfType<DomainManifestStereoType>()
					.Any()
				)
				.FirstOrDefault
				()
				??
				throw new
					ArgumentException("E2579-20: domain load did not find a domain-manifest among the given arguments.");
		}

		private IReadOnlyPublicationRecord ValidateTrustList()
		{
			return
				Arguments
				.Where
				(
					e =>
					e
					.GetStereoTypes()
					.OfType<TrustListPublicationKind>()
					.Any()
				)
				.FirstOrDefault
				()
				??
				throw new
					ArgumentException("E2579-20: domain load did not find a domain-manifest among the given arguments.");
		}
	}
}
