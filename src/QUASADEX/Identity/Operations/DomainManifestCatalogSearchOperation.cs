using System;
using QUASADEX.Catalog.Operations;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Storage.Locators;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Operations;
using Common;

namespace QUASADEX.Identity.Operations
{
	/// <summary>
	/// Implements domain catalog search operation.
	/// </summary>
	public class DomainManifestCatalogSearchOperation
		: StandardOperation
	{
		private DomainManifestCatalogSearchCommand _node;
		private string _what; // lower-case.

		/// <summary>
		/// Gets the search subject, lower-case.
		/// </summary>
		protected string What
		{
			// Converted and lower-cased once, then cached; a missing subject falls back to
			// "domain-manifest", so the switch below never sees null.
			get => _what = _what ?? ExpressionConverter.ConvertToString(EC, _node.What ?? "domain-manifest").ToLower();
		}

		/// <summary>
		/// Initializes a new instance.
		/// </summary>
		/// <param name="ec">Execution context.</param>
		/// <param name="journal">The operation journal, if any.</param>
		public DomainManifestCatalogSearchOperation(IExecutionContext ec, OperationJournalWriter journal = default)
			: base(ec, journal)
		{
		}

		/// <summary>
		/// Sets and returns the operation with the command.
		/// </summary>
		/// <param name="node">The command in chain.</param>
		public DomainManifestCatalogSearchOperation WithNode(DomainManifestCatalogSearchCommand node)
		{
			_node = node;

			return this;
		}

		/// <summary>
		/// Executes the operation and returns a publication-record(s).
		/// </summary>
		/// <returns>The publication record(s).</returns>
		public IPublicationRecord Execute()
		{
			IPublicationRecord result;
			var _showverbose = ShowVerbose;
			var _message = Log.CreateDebug();

			CreateJournal();

			var _handle = DomainConverter.ConvertToDomainHandle(EC, _node.Domain);

			// The resolved handle is published as a context parameter before the search runs, so
			// it is visible to whatever the search evaluates.
			EC.SetParameter("__domain", _handle);

			// A trust argument is optional; when absent the manifest search gets no trust
			// collection instead of a converted empty one.
			var _trust = _node.Trust == default(object) ? default : SecurityConverter.ConvertToTrustCollection(EC, _node.Trust);

			try
			{
				Journal.Write("What", What);

				DomainSearchOperation _search;

				switch (What) // lower-case.
				{
					// Both spellings select the same manifest search; matching is on the
					// lower-cased subject, so "Domain" also lands here.
					case "domain-manifest": // backward compatible.
					case "domain":
						_search = new QUASADEX.Operations.Domain.DomainManifestSearchOperation(EC, Journal).WithTrust(_trust);
						break;
					case "trust-list":
						_search = new QUASADEX.Operations.Domain.DomainTrustListSearchOperation(EC, Journal);
						break;
					default:
						// Any other subject is rejected before a search is built; the message
						// shows the caller's original spelling, not the lower-cased one.
						throw new ArgumentException(message: "E2441-04: domain manifest search cannot process [What] argument " + _node.What?.ToString() + ".");
				}

				Journal.Write("Operation", _search);

				_search = _search.WithSource(_node.Storage).WithSpecifier(_handle.Specifier);

				result = _search.Search();

				_message = _message.WithHeader("E2165-33: domain " + _handle.Name.Quote() + " " + _node.What + " publication was found at " + _search.SourceURI.Quote() + ".");
			}
			catch (Exception _e)
			{
				// A failure is promoted to a warning and shown whenever warnings are enabled, even
				// if verbose output was off.
				_showverbose = _showverbose || ShowWarnings;

				_message =
					_message
					.WithSeverity(LogSeverity.Warning)
					.WithHeader("E2143-40: domain {0} catalog manifest search has failed:\n{1}", _handle.Name.Quote(), _e.ToSummaryString());

				throw;
			}
			finally
			{
				// Runs on both paths, so the journal is always closed with either the success or
				// the warning message.
				EndJournal(_message, _showverbose);
			}

			return result;
		}
	}
}
