using System;
using System.Collections.Generic;
using System.Linq;

using Common;

using QUASADEX.Commands.Catalog.Results;
using QUASADEX.Commands.Trust;
using QUASADEX.ContentTypes.Applications;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Operations;
using QUASADEX.StereoTypes;
using QUASADEX.Trust;
using QUASADEX.Trust.Statements;

namespace QUASADEX.Catalog.Operations
{
	/// <summary>
	/// Searches the default catalog for the freshness publications an authority signed for a
	/// subject's key (AUTHORITY FRESHNESS SIGN publishes them under the key's freshness keyword)
	/// and states each certificate status found as an intent its signer signed for the subject.
	/// The subject's trust collection takes the result as evidence for the Freshness intent.
	/// </summary>
	public class CertificateFreshnessSearchOperation : CatalogSearchOperation
	{
		private object _subject;
		private string _keyid;
		private readonly List<TrustStatement> _found = new List<TrustStatement>();
		private readonly List<KeyValuePair<CatalogResultItem, SignedIntentStatement>> _items = new List<KeyValuePair<CatalogResultItem, SignedIntentStatement>>();

		/// <summary>
		/// Each catalog item found with a status statement it holds.
		/// </summary>
		public IReadOnlyList<KeyValuePair<CatalogResultItem, SignedIntentStatement>> Found => _items;

		public CertificateFreshnessSearchOperation(IExecutionContext ec, OperationJournalWriter journal = null) : base(ec, journal)
		{
			SetAcceptContentType(new EncodedPublicationContentType());
		}

		public CertificateFreshnessSearchOperation WithSubject(Subject subject)
		{
			_subject = subject ?? throw new ArgumentNullException();
			_keyid = subject.KeyID;
			return this;
		}

		/// <summary>
		/// The subject is the principal itself, e.g. for an authority that revokes what it signed.
		/// </summary>
		public CertificateFreshnessSearchOperation WithSubject(global::Security.ISecurityPrincipal subject)
		{
			_subject = subject ?? throw new ArgumentNullException();
			_keyid = subject.KeyID;
			return this;
		}

		/// <summary>
		/// An unavailable catalog gives a storage-unavailable statement, no publication an empty
		/// statement; otherwise the signed statuses found.
		/// </summary>
		public TrustStatement Execute()
		{
			TrustStatement result;
			var verbose = ShowVerbose;
			var l = Log.CreateDebug().WithHeader("M2158-40: certificate freshness search ...");

			CreateJournal();
			try
			{
				var keyid = _keyid ?? throw new InvalidOperationException("E2158-41: certificate freshness search requires a subject key.");
				Journal.Write("Subject", _subject);

				if (IsCatalogAvailable)
				{
					SearchLoop(QualifierFactory.CreateKeyFreshnessKeyword(keyid));
					result = _found.Any() ? new TrustCollectionStatement(_found) : (TrustStatement)new EmptyTrustStatement();
				}
				else
				{
					Journal.WriteEmptyElement("CatalogUnavailable");
					result = new StorageUnavailableFreshnessStatement();
				}
				l = l.WithHeader("M2158-40: certificate freshness search {0} found {1} statement(s).", keyid, _found.Count);
			}
			catch (Exception x)
			{
				verbose = true;
				l = l.WithSeverity(LogSeverity.Warning).WithHeader("E2158-42: certificate freshness search failed:\n{0}", x.ToSummaryString());
				throw;
			}
			finally
			{
				EndJournal(l, verbose);
			}
			return result;
		}

		/// <summary>
		/// Takes the key trust elements of a signed publication that name the subject's key; each
		/// signer of the publication states each certificate status of such an element.
		/// </summary>
		protected override bool ItemQualify(CatalogResultItem item)
		{
			var elements = item.Descriptor?.Items.OfType<KeyTrustElement>()
				.Where(e => e.KeyIdentifiers.Any(k => String.Equals(k?.ToString(), _keyid, StringComparison.OrdinalIgnoreCase)))
				.ToList();

			if (elements == null || !elements.Any()) return false;
			if (!GetSigners(item, out var signers)) return false;

			var added = false;
			foreach (var signer in TrustStatementConverter.GetSigners(signers))
			{
				foreach (var status in elements.SelectMany(e => e.Intents).OfType<CertificateStatus>())
				{
					var statement = new SignedIntentStatement(signer, status, _subject);
					_found.Add(statement);
					_items.Add(new KeyValuePair<CatalogResultItem, SignedIntentStatement>(item, statement));
					added = true;
				}
			}
			Journal.Write(added ? "Accepted" : "NoStatus", item.ContentKey);
			return added;
		}

		protected override bool AreEnoughItemsFound() => _items.Select(e => e.Key).Distinct().Count() >= ResultCountLimit;
	}
}
