using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security;

using QUASADEX.Catalog;
using QUASADEX.Catalog.Operations;
using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Catalog.Results;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Publication;
using QUASADEX.Commands.Storage;
using QUASADEX.ContentTypes.Applications;
using QUASADEX.Exceptions;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Logging;
using QUASADEX.Publication;
using QUASADEX.StereoTypes;
using QUASADEX.StereoTypes.Trust;
using QUASADEX.Trust;
using QUASADEX.Trust.Statements;

using Common;
using Security;

namespace QUASADEX.Operations
{
	/// <summary>
	/// operation to locate a trusted domain publication from the catalogs.
	/// </summary>
	public abstract class DomainSearchOperation : CatalogSearchOperation
	{
		#region private fields
		private readonly HashSet<ISecurityPrincipal> _rejectedsigners;
		private IPublicationRecord _result;
		private string _domainname;
		private int _rejected;

		#endregion

		#region private types

		/// <summary>
		/// the conversation parameters.
		/// </summary>
		private class DomainParameters
		{
			public DomainSpecifier Specifier;
			public readonly List<object> Sources = new List<object>();
		}

		/// <summary>
		/// The search inputs are kept separate from the catalog search state and are filled in
		/// through the fluent With methods before Search is called.
		/// </summary>
		private readonly DomainParameters DP = new DomainParameters();
		#endregion

		#region public properties

		/// <summary>
		/// gets the kind.
		/// </summary>
		public abstract string Kind { get; }
		#endregion

		#region public methods

		/// <summary>
		/// constructs the operation.
		/// </summary>
		/// <param name="ec">the execution context.</param>
		/// <param name="journal">the journal writer.</param>
		public DomainSearchOperation(IExecutionContext ec, OperationJournalWriter journal) : base(ec, journal)
		{
			_rejectedsigners = new HashSet<ISecurityPrincipal>();
			SetAcceptContentType(new EncodedPublicationContentType());
		}

		/// <summary>
		/// adds the given source to the current specifiers.
		/// </summary>
		/// <param name="argument">the argument.</param>
		/// <returns>the operation.</returns>
		public DomainSearchOperation WithSource(object argument)
		{
			DP.Sources.Add(argument);
			return this;
		}

		/// <summary>
		/// sets the current specifier.
		/// </summary>
		/// <param name="argument">the argument.</param>
		/// <returns>the argument.</returns>
		public DomainSearchOperation WithSpecifier(DomainSpecifier argument)
		{
			DP.Specifier = argument;
			return this;
		}

		/// <summary>
		/// performs the search.
		/// </summary>
		/// <returns>the publication record.</returns>
		public IPublicationRecord Search()
		{
			var visible = ShowVerbose;
			var sources = new CatalogSpecifierCollection();

			Trace("searching " + Kind + " domain " + DomainName.Quote() + " ...");
			CreateJournal();
			var footer = Log.CreateDebug().WithHeader("M2118-06: domain {0} searching {1} ...", DomainName, Kind).WithEventCode(this, "Search");
			try
			{
				// The caller's sources are searched in order and the superior storage locator is
				// always searched last, so a nearer catalog wins when several of them hold a
				// match.
				sources.Specifiers.AddRange(DP.Sources);
				sources.Specifiers.Add(new SuperiorStorageLocator());
				foreach (var s in sources.Specifiers)
				{
					SetSource(s);
					if (!Validate())
					{
						// A catalog that fails validation aborts the whole search instead of
						// skipping on to the next source.
						throw new CatalogStorageUnavailableException("E2116-05: catalog [" + s + "] is unavailable.");
					}
					Journal.Write("Catalog", Catalog);
					Trace("using catalog [" + Catalog + "] ...");

					Journal.Write("SearchArgument", DomainName);
					var argument = GetSearchQualifier(Specifier);
					Journal.Write("SearchQualifier", argument.ToDebugString());
					SearchInitiate(argument);
					// Paging continues until an item qualifies or the catalog has no more pages.
					while (!AreEnoughItemsFound())
					{
						if (!SearchContinue())
						{
							break;
						}
					}
					if (_result != null)
					{
						break;
					}
				}
				var msg = "domain " + DomainName.Quote() + " " + Kind;
				if (_result == null)
				{
					footer = footer.WithSeverity(LogSeverity.Error);
					// If a candidate was rejected for trust in any catalog, the search reports it
					// as untrusted rather than not found, and lists every signer that was
					// rejected.
					if (_rejected > 0)
					{
						msg = msg + " found, but not trusted; none of the signers (" + _rejectedsigners.Select(e => e.Name).ToSeparatorList() + ") was accepted.";
						throw new DomainManifestNotTrustedException("E2077-23: " + msg);
						//<====
					}
					// Catalog here is the last source searched, which is always the superior
					// storage locator.
					msg = msg + " not found in " + Catalog.URI.Quote() + ".";
					throw new DomainManifestNotFoundException("E2077-37: " + msg);
					//<====
				}
				Journal.Write("Result", _result);
				msg = msg + " search completed.";
				footer = footer.WithSeverity(LogSeverity.Trace).WithHeader("M2118-04: {0}", msg);
			}
			catch (Exception e)
			{
				// A failure makes the journal visible when warnings are shown, even if verbose
				// output is off.
				visible = visible || ShowWarnings;
				Journal.Write("Error", e);
				footer = footer.WithSeverity(LogSeverity.Error).WithHeader("E2118-05: domain {0} search {1} failed:\n{2}", DomainName.Quote(), Kind, e.ToSummaryString()).WithExceptionData(e);
				throw;
			}
			finally
			{
				// The journal is closed on success and on failure alike, using whichever footer
				// was built last.
				EndJournal(footer, visible);
			}
			return _result;
			//<==
		}
		#endregion

		#region private methods

		/// <summary>
		/// qualifies the current item and returns the document as a memory stream.
		/// </summary>
		/// <param name="item">the item.</param>
		/// <returns>a value that indicats whether the item qualified.</returns>
		protected override bool ItemQualify(CatalogResultItem item)
		{
			if (!item.IsPublication)
			{
				return false;
				//<==
			}
			Trace("validating domain manifest publication [" + item + "] ...");
			using (Journal.CreateBracket(nameof(CatalogResultItem)))
			{
				Journal.Write("Anchor", item.Anchor);
				var desc = item.Descriptor;
				if (!QualifyDocument(desc))
				{
					Journal.WriteEmptyElement("NotTheDesiredKindOfDocument");
					return false;
					//<==
				}
				// When several qualified names are present, the last one is the one checked.
				var name = desc.Items.OfType<QualifiedNameElement>().LastOrDefault();
				if (name == null)
				{
					Journal.WriteEmptyElement("MissingQualifiedName");
					return false;
					//<==
				}
				var record = EC.Target.LoadPublication(desc);
				//trust qualification -
				var t1 = EC.QualifyTrust(null, item, new IsSignerOf());
				var t2 = EC.QualifyTrust(null, record, new IsSignerOf());
				var statement = new TrustCollectionStatement(t1, t2);
				Journal.Write("PublicationTrust", statement);
				var result = QualifyTrust(EC, statement);
				if (result is AcceptStatement)
				{
					Journal.WriteEmptyElement("Accepted");
					// The trust statement that was accepted is attached to the record so later
					// consumers can inspect why it was trusted.
					record.AddItem(new PublicationRecordTrustAnnotation(statement));
					_result = record;
					return true;
				}
				else
				{
					_rejected++;
					Journal.Write("Rejected", result);
					foreach (var p in TrustStatementConverter.GetSigners(statement))
					{
						_rejectedsigners.Add(p);
					}
					return false;
				}
			}
		}

		/// <summary>
		/// validates the domain name.
		/// </summary>
		/// <returns>the domain name.</returns>
		private string ValidateDomainName()
		{
			if (_domainname == null)
			{
				var name = Specifier.Name;
				// Wildcard host names pass this check.
				if (!NameValidation.ValidateHostName(name))//allow wildcards
				{
					throw new ArgumentException("E2393-06: domain name " + name.Quote() + " was not accepted.");
				}
				// The name is lower cased once and cached, so the case of the specifier does not
				// affect journal entries or the signer checks that follow.
				_domainname = name.ToLower();
			}
			return _domainname;
		}

		/// <summary>
		/// gets the qualifier for the current search.
		/// </summary>
		/// <param name="domspec">the domain specifier</param>
		/// <returns>the search qualifier.</returns>
		protected abstract IQualifier GetSearchQualifier(DomainSpecifier domspec);

		protected abstract TrustStatement QualifyTrust(IExecutionContext ec, TrustStatement trust);
		#endregion

		#region protected properties

		/// <summary>
		/// abstract method to qualify the given document.
		/// </summary>
		/// <param name="desc">the document.</param>
		/// <returns>a value that indicates whether it was accepted.</returns>
		protected abstract bool QualifyDocument(PublicationDescriptor desc);
		#endregion

		#region private properties

		/// <summary>
		/// gets the specifier.
		/// </summary>
		protected DomainSpecifier Specifier
		{
			get { return DP.Specifier ?? throw new ArgumentException("E2393-05: domain specifier required."); }
		}

		/// <summary>
		/// gets the domain name.
		/// </summary>
		protected string DomainName
		{
			get { return ValidateDomainName(); }
		}
		#endregion

		#region protected methods

		/// <summary>
		/// returns a value that indicates whether enough items were discovered.
		/// </summary>
		/// <returns>a value that indicates whether it found the one.</returns>
		protected override bool AreEnoughItemsFound()
		{
			// A single accepted publication ends the search.
			return _result != null;
			//<==
		}
		#endregion
	}
}
