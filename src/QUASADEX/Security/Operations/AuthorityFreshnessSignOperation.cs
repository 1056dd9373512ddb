using System;
using System.Linq;

using Common;

using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Publication;
using QUASADEX.Commands.Security;
using QUASADEX.Commands.Security.Results;
using QUASADEX.Commands.Trust;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Operations;
using QUASADEX.Security.Abstract;
using QUASADEX.StereoTypes;

namespace QUASADEX.Security.Operations
{
	/// <summary>
	/// AUTHORITY FRESHNESS SIGN: the signer (an authority, or an identity that owns the subject)
	/// publishes in the catalog a record that states the certificate statuses of the subject's
	/// key (fresh unless others are given). The record is found under the key's freshness keyword,
	/// which is where the certificate freshness search of a principal looks.
	/// </summary>
	internal class AuthorityFreshnessSignOperation : AuthorityFreshnessOperation
	{
		protected override System.Collections.Generic.IEnumerable<Object> DefaultIntents => new Object[] { new CertificateFresh() };

		public AuthorityFreshnessSignOperation(IExecutionContext ec, OperationJournalWriter journal = null) : base(ec, journal)
		{
		}

		public AuthorityFreshnessSignOperation WithNode(AuthorityFreshnessSignCommand node)
		{
			// An authority signs with its own identity.
			SetActor(node.Signer is IAuthorityHandle a ? a.Identity : node.Signer);
			SetCatalog(node.Storage);
			P.Subject = node.Subject;
			P.Status.AddRange(node.Status);
			return this;
		}

		public AuthorityFreshnessSignResult Execute()
		{
			var verbose = ShowVerbose;
			var l = Log.CreateDebug().WithHeader("M2179-10: authority freshness sign ...");
			AuthorityFreshnessSignResult result;

			CreateJournal();
			try
			{
				var subject = Subject ?? throw new ArgumentException("E2179-11: freshness subject required.");
				var keyid = subject.KeyID;
				var intents = Intents.Cast<StereoType>().ToList();

				Journal.Write("Signer", ActorRequired);
				Journal.Write("Subject", subject);
				Journal.Write("Status", intents);

				var element = new KeyTrustElement();
				element.Intents.AddRange(intents);
				element.KeyIdentifiers.Add(keyid);

				var create = new PublicationCreateCommand();
				create.Items.Add(QualifierFactory.CreateKeyFreshnessKeyword(keyid));
				create.Items.Add(element);
				Target.ExecuteExtract(out IReadOnlyPublicationRecord record, create);

				var publish = new CatalogPublishCommand
				{
					Signer = ActorRequired,
					Destination = Catalog,
					Source = record
				};
				Target.ExecuteExtract(out CatalogPublishResult published, publish);

				result = new AuthorityFreshnessSignResult
				{
					Publication = record,
					Attachments = new[]
					{
						new CatalogAttachResult
						{
							CatalogURI = Catalog.URI,
							ContentKey = published.ContentKey,
							ContentLocator = published.ContentLocator,
							Anchors = published.Anchors,
							Items = published.Items
						}
					}
				};

				// The subject checks its freshness again on next use.
				(subject as IPrincipalHandle)?.InvalidateFreshness();

				l = l.WithHeader("M2179-10: authority freshness sign {0} [{1}] on {2}.", subject.Name.Quote(), intents.ToSeparatorList(", "), Catalog.URI.Quote());
			}
			catch (Exception x)
			{
				verbose = true;
				l = l.WithSeverity(LogSeverity.Error).WithHeader("E2179-12: authority freshness sign failed:\n{0}", x.ToSummaryString()).WithExceptionData(x);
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
