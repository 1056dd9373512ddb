using System;
using System.Collections.Generic;
using System.Linq;

using Common;
using Cube.Interface;

using QUASADEX.Catalog.Operations;
using QUASADEX.Commands.Security.Results;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Operations;
using QUASADEX.Security.Abstract;
using QUASADEX.StereoTypes;

namespace QUASADEX.Security.Operations
{
	/// <summary>
	/// AUTHORITY FRESHNESS REVOKE: detaches from the catalog the freshness records the signer
	/// published for the subject's key that state one of the given statuses (fresh unless others
	/// are given); records of other signers stay.
	/// </summary>
	internal class AuthorityFreshnessRevokeOperation : AuthorityFreshnessOperation
	{
		/// <summary>
		/// The most records one revocation looks at.
		/// </summary>
		private const int MaximumRecords = 100;

		protected override IEnumerable<Object> DefaultIntents => new Object[] { new CertificateFresh() };

		public AuthorityFreshnessRevokeOperation(IExecutionContext ec, OperationJournalWriter journal = null) : base(ec, journal)
		{
		}

		public AuthorityFreshnessRevokeOperation WithSigner(object argument)
		{
			SetActor(argument is IAuthorityHandle a ? a.Identity : argument);
			return this;
		}

		public AuthorityFreshnessRevokeOperation WithSubject(object argument)
		{
			P.Subject = argument;
			return this;
		}

		public AuthorityFreshnessRevokeOperation WithStatus(IEnumerable<object> status)
		{
			if (status != null) P.Status.AddRange(status);
			return this;
		}

		public AuthorityFreshnessRevokeResult Execute()
		{
			var verbose = ShowVerbose;
			var l = Log.CreateDebug().WithHeader("M2179-20: authority freshness revoke ...");
			var result = new AuthorityFreshnessRevokeResult();

			CreateJournal();
			try
			{
				var signer = ActorRequired;
				var subject = Subject ?? throw new ArgumentException("E2179-21: freshness subject required.");
				var intents = Intents.Select(i => i.GetType()).ToList();

				Journal.Write("Signer", signer);
				Journal.Write("Subject", subject);

				var search = new CertificateFreshnessSearchOperation(EC, Journal).WithSubject(subject);
				search.SetSource(Catalog);
				search.SetActor(signer);
				search.SetResultCountLimit(MaximumRecords);
				search.Execute();

				var matched = search.Found
					.Where(e => e.Value.Signature.Signer.KeyID == signer.KeyID && intents.Contains(e.Value.Intent.GetType()))
					.Select(e => e.Key)
					.Distinct()
					.ToList();

				result.NumberOfAttachmentsMatched = matched.Count;

				var provider = Catalog.GetService<IProvider>()
					?? throw new InvalidOperationException("E2179-22: catalog " + Catalog.URI.Quote() + " has no provider.");

				foreach (var item in matched)
				{
					var id = new AttachmentIdentifier
					{
						AnchorKey = item.Anchor.Data,
						ContentType = item.RawContentType ?? item.ContentType?.GetMimeType(),
						Index = item.Index,
						ContentKey = item.ContentKey.Data
					};
					if (provider.Detach(id).Disposition == AttachmentDisposition.Delete)
					{
						result.NumberOfAttachmentsDetached++;
					}
				}

				(subject as IPrincipalHandle)?.InvalidateFreshness();

				l = l.WithHeader("M2179-20: authority freshness revoke {0} detached {1} of {2} record(s).", subject.Name.Quote(), result.NumberOfAttachmentsDetached, result.NumberOfAttachmentsMatched);
			}
			catch (Exception x)
			{
				verbose = true;
				l = l.WithSeverity(LogSeverity.Error).WithHeader("E2179-23: authority freshness revoke failed:\n{0}", x.ToSummaryString()).WithExceptionData(x);
				throw;
			}
			finally
			{
				EndJournal(l, verbose);
			}
			return result;
		}
	}
}
