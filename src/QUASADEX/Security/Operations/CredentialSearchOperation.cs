/*
 * Finds a published credential for a subject by searching the catalog. If no qualifier has been
 * set, one is built from the subject's primary name. The search continues page by page until
 * enough items are found or no pages remain. ItemQualify accepts an item only if an attachment
 * signer carries the subject's key ID and its publication record contains a credential validator
 * element; accepted items are loaded into credentials and collected. Execute returns the first
 * credential collected. If nothing is found or an error occurs, it logs the problem and returns
 * null instead of throwing.
 */
using QUASADEX.Catalog;
using QUASADEX.Catalog.Operations;
using QUASADEX.Commands;
using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Catalog.Results;
using QUASADEX.Commands.Content.Specifiers;
using QUASADEX.Commands.Identifiers;
using QUASADEX.Commands.Publication.Elements;
using QUASADEX.Commands.Security.Credentials;
using QUASADEX.Exceptions;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Operations;
using QUASADEX.Security.Credentials;
using QUASADEX.Trust;
using QUASADEX.Trust.Statements;
using Common;
using Security;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QUASADEX.Security.Operations
{
	internal class CredentialSearchOperation : CatalogSearchOperation
	{
		private readonly List<ICredentialObject> _results;
		/// <summary>
		/// The subject is converted on first read and then cached. A ForUser call made after the
		/// subject has been read has no effect on it.
		/// </summary>
		private Lazy<IPrincipalHandle> _subject;
		private Lazy<ServiceSpecifier> _specifier;
		private String _upn;

		protected CredentialSearchCommand Node { get; private set; }
		protected IPrincipalHandle Subject { get => _subject.Value; }

		#region Constructors

		public CredentialSearchOperation(IExecutionContext ec, OperationJournalWriter journal = null)
			: base(ec, journal)
		{
			_results = new List<ICredentialObject>();
			_subject = new Lazy<IPrincipalHandle>(ValidateSubject);
			_specifier = new Lazy<ServiceSpecifier>(ValidateServiceSpecifier);
			// A default node is created so that ForUser and ForService can be used without calling
			// WithNode. Calling WithNode later replaces this node, along with any values already
			// set on it.
			Node = new CredentialSearchCommand();
		}

		#endregion Constructors

		private IPrincipalHandle ValidateSubject()
		{
			return base.SecurityConverter.ConvertToPrincipalHandle(EC, Node.Subject);
		}

		private ServiceSpecifier ValidateServiceSpecifier()
		{
			return Node.ServiceSpecifier is ServiceSpecifier v
				? v
				: throw new ArgumentException($"E2861-13: credential service specified [{Node.ServiceSpecifier}] was not accepted.");
		}

		#region Methods

		public CredentialSearchOperation WithNode(CredentialSearchCommand node)
		{
			Node = node;
			SetActor(Node.Actor);
			return this;
		}

		public CredentialSearchOperation WithActor(Object argument)
		{
			SetActor(argument);
			return this;
		}

		public CredentialSearchOperation ForUser(IPrincipalHandle principal)
		{
			Node.Subject = principal;
			return this;
		}

		public CredentialSearchOperation ForService(ServiceSpecifier specifier)
		{
			Node.ServiceSpecifier = specifier;
			return this;
		}

		public ICredentialObject Execute()
		{
			var result = default(ICredentialObject);
			var visualize = ShowVerbose;

			var debugmessage = Common.Log.CreateDebug()
				.WithHeader("M2382-10: credential-search ...").WithFormattedData(Node);

			CreateJournal();

			try
			{
				// Validation comes first. If no qualifier has been supplied, ValidateArgument
				// builds one from the subject, and the journal entries that follow depend on that
				// qualifier.
				Validate();
				ValidateArgument();
				ValidateQualifier();
				Journal.Write("Actor", ActorRequired);
				Journal.Write("Qualifier", Qualifier);
				Journal.Write("Subject", Subject);
				Journal.Write($"Catalog", Catalog?.URI ?? "(no catalog)");

				if (ShowVerbose)
					Log.Debug($"[{this,-30}] searching credential {Subject} qualifier {Qualifier.ToDebugString()} ...");

				SearchInitiate(Qualifier);

				// SearchContinue returning false means the catalog has no more results, which ends
				// the loop even if too few items were found.
				while (!AreEnoughItemsFound())
				{
					if (!SearchContinue())
						break;
				}

				// collect result...

				result = ExtractCredential();

				if (result == null)
				{
					visualize = true;
					debugmessage = debugmessage.WithSeverity(Common.LogSeverity.Error)
						.WithHeader($"E2382-11: credential-search failed.");
				}
				else
				{
					Journal.Write("Result", result);
					debugmessage = debugmessage.WithSeverity(Common.LogSeverity.Information)
						.WithHeader($"M2381-10: credential-search successful.");
				}
			}
			catch (Exception E)
			{
				visualize = visualize || ShowWarnings;
				debugmessage = debugmessage.WithSeverity(Common.LogSeverity.Error)
						.WithHeader($"E2382-12: credential-search error [{E.GetType().Name}]:")
						.WithData(this.Actor == null ? "anonymous" : Actor.Name)
						.WithExceptionData(E);

				// Errors are reported only through the log and the journal; callers receive null.
				result = null;
			}
			finally
			{
				EndJournal(debugmessage, visualize);
			}

			return result;
		}

		/// <summary>
		/// Builds the keyword qualifier from the subject's primary name, and keeps that name for
		/// the "credential unavailable" message.
		/// </summary>
		private void ValidateArgument()
		{
			if (!base.HasQualifier)
			{
				if (_subject == null)
					throw new ArgumentException("E2382-13: credential search subject was not specified.");

				_upn = Subject.PrimaryName;
				base.SetQualifier(BuildQualifier());
			}
		}

		/// <summary>
		/// Returns true only when a credential was loaded and added to the results. Each rejection
		/// is recorded in the journal under its reason, inside a bracket keyed by the item's
		/// content key.
		/// </summary>
		protected override Boolean ItemQualify(CatalogResultItem item)
		{
			using (Journal.CreateBracket("ItemQualify", w => w.WriteAttributeString("ContentKey", item.ContentKey.Data.To7String())))
			{
				try
				{
					if (!GetSigners(item, out var signers))
					{
						Journal.WriteEmptyElement("NoSigners");
						return false;
					}

					Journal.Write("Signers", signers);

					if (!CheckSigners(signers))
					{
						Journal.WriteEmptyElement("SignersNotAccepted");
						return false;
					}

					var bs = new BinaryContentSpecifier();

					bs.Data = item.Content;
					bs.ContentType = item.ContentType;

					var record = base.PublicationConverter.ConvertToPublicationRecord(EC, bs, null);

					Journal.Write("PublicationRecord", record);

					// When the record contains several validator elements, the last one is used.
					var element = record.Items.OfType<CredentialValidatorElement>().LastOrDefault();

					if (element == null)
					{
						Journal.WriteEmptyElement("ValidatorElementNotFound");
						return false;
					}

					var credential = new CredentialFactory(EC).WithActor(ActorRequired).Load(element, item.Content);

					Journal.Write("Credential", credential);

					_results.Add(credential);
				}
				catch (Exception E)
				{
					Journal.Write("Error", E);
					// Transient errors are rethrown, which aborts the whole search. Any other
					// error is logged as a warning and only rejects this item.
					if (IsTransientException(E))
						throw;

					Log.CreateWarning()
						.WithHeader($"W3085-12: credential search item qualify error [{E.GetType().Name}]:")
						.WithExceptionData(E)
						.Submit();

					return false;

				}
			}

			return true;
		}

		private ICredentialObject ExtractCredential()
		{
			return _results.FirstOrDefault() ?? throw new CredentialUnavailableException($"E2209-12: user {_upn.Quote()} credential unavailable, consider identity credential publication.");
		}

		private IQualifier BuildQualifier()
		{
			return base.QualifierFactory.CreateCredentialKeyword(_upn, "x-generic");
		}

		/// <summary>
		/// Accepts the signers if at least one attachment signer's key ID equals the subject's key
		/// ID. Other kinds of statement are ignored.
		/// </summary>
		private Boolean CheckSigners(TrustStatement signers)
		{
			return signers
				.GetElements()
				.OfType<AttachmentSignerStatement>()
				.Any(v => v.Signer.KeyID == Subject.KeyID);
		}

		#endregion Methods
	}
}
