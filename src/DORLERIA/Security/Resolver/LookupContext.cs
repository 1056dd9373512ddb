/*
 * Resolves one user's security context (certificate) and manifest entry through an event-driven
 * state machine built on StatefulObject. Search queues a SearchEvent, which moves the context from
 * Initial into the first searching state. Entering each searching state starts one lookup:
 * inventory, local certificates, contact manager, a pass-through domain step, then search
 * repositories. Each lookup answers by queuing a ReportContextEvent, and ProcessReportContext
 * merges its findings and picks the next state. Reaching Resolved or NotFound completes every
 * queued waiter with the same CertificateLookupResult, and later searches are answered at once
 * from the stored state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using Common;
using Common.Collections;
using Common.Stateful;

using DORLERIA.Changes;
using DORLERIA.Extensions;
using DORLERIA.Interfaces;
using DORLERIA.Publications;
using DORLERIA.Publications.Data;
using DORLERIA.Repositories;
using DORLERIA.Security.Data;
using Security.Context;

namespace DORLERIA.Security.Resolver
{
	using DORLERIA.Diagnostics;
	using DORLERIA.Exceptions;
	using DORLERIA.Manifest;
	using DORLERIA.Streams;

	using Token = String; using ContentKey = String;
	using RepositoryKey = String; using LocalPath = String;
	using ManifestPath = String; using UserName = String;

	internal class LookupContext : StatefulObject
	{
		public LookupContext(ICollectionManager collections, UserName username, CertificateLookupParameters clp)
		{
			Collections = collections;
			// A null clp is replaced by default parameters, so Parameters is never null
			// afterwards.
			Parameters = clp ?? new CertificateLookupParameters(); 
			SearchRepositories = new OrderedSet<IRepositoryLocator>();
			UserName = username;

			_id = ObjectNumberFactory.GetNextID();
			_searchwaiters = new WaitableEventQueue<SearchEvent>(); _messages = new List<ILogMessageTemplate>(); 
			
			var affected = Parameters.Affected;
			// The affected repository goes into SearchRepositories here, so GetSearchRepositories
			// adds it after any original-repository attribute and before the preference or default
			// repositories.
			if (affected is not null) SearchRepositories.Add(affected);

			#region dispatch

			this.AddHandler<SearchEvent>(ProcessSearch);
			this.AddHandler<ReportContextEvent>(ProcessReportContext);
			this.AddHandler<JournalEvent>(ProcessJournal);
			#endregion

			Trace(Verbose, $"M5043-10: ctor {username.Quote()}.");
		}

		/// <summary> STATE -------------------------------- </summary>
		private abstract class SearchingState: StateBase { protected SearchingState() { } }
		private class Inventory: SearchingState { public Inventory(): base() { } }
		private class Certificates: SearchingState { public Certificates(): base() { } }
		private class ContactManager: SearchingState { public ContactManager(): base() { } }
		private class Domain: SearchingState { public Domain(): base() { } }
		private class Repositories: SearchingState { public Repositories() : base() { } }

		/// <summary>
		/// Any CompletedState makes OnEnterState complete the waiters, and makes ProcessSearch
		/// answer new searches immediately.
		/// </summary>
		private abstract class CompletedState: StateBase { protected CompletedState(): base() { } }
		private class Resolved: CompletedState { public Resolved(): base() { } }
		private class NotFound: CompletedState { public NotFound(): base() { } }

		/// <summary> EVENTS -------------------------------- </summary>
		private class SearchEvent: WaitableEventTaskBase<CertificateLookupResult> { public SearchEvent() { } }
		private class ReportContextEvent: EventBase
		{
			public ISecurityContext Credential { get; }
			public IManifestEntry ManifestEntry { get; }
			public Exception Error { get; }
			/// <summary>
			/// Carries no credential and no manifest entry, so ProcessReportContext treats it as a
			/// miss and advances the chain.
			/// </summary>
			public ReportContextEvent() { /*NotFound*/}
			/// <summary>
			/// ProcessReportContext never reads Error, so an errored lookup advances the state
			/// exactly like a miss.
			/// </summary>
			public ReportContextEvent(Exception error) { this.Error = error; /*the context is errored*/ }
			public ReportContextEvent(ISecurityContext security, IManifestEntry mentry)
			{
				Credential = security; ManifestEntry = mentry;
			}

			/// <summary>
			/// A null contact leaves both properties null, giving the same result as the
			/// parameterless constructor.
			/// </summary>
			public ReportContextEvent(IContactReference contact)
			{
				if (contact is not null) 
				{ 
					Credential = contact.Credential; ManifestEntry = contact.ManifestEntry; 
				}
			}

			public override string ToString()
			{
				return base.GetType().Name + '(' + 
					Credential?.UserName + ',' + ManifestEntry?.Path?.ToRootedPath() + ')';
			}
		}
		private class JournalEvent : EventBase {
			public ILogMessageTemplate Message { get; }
			public JournalEvent(ILogMessageTemplate message) => Message = message; }

		private readonly int _id; 
		private readonly WaitableEventQueue<SearchEvent> _searchwaiters;
		private readonly List<ILogMessageTemplate> _messages;
		/// <summary>
		/// _security and _mentry keep the first non-null value reported; later reports cannot
		/// replace them.
		/// </summary>
		private ISecurityContext _security;
		private IManifestEntry _mentry;

		private ICollectionManager Collections { get; }
		public CertificateLookupParameters Parameters { get; }
		public OrderedSet<IRepositoryLocator> SearchRepositories { get; }
		public string UserName { get; }

		protected bool Verbose => ClassTrace.IsTraceEnabled(typeof(DORLERIACertificateResolverTraceFlag));
		protected override bool ShowEvents => ClassTrace.IsTraceEnabled(typeof(DORLERIACertificateResolverEventsTraceFlag));

		/// <summary>
		/// Warnings are traced when either the verbose flag or the warnings flag is enabled.
		/// </summary>
		protected bool ShowWarnings => Verbose || ClassTrace.IsTraceEnabled(typeof(DORLERIACertificateResolverWarningsTraceFlag));

		public override string ToString() { return GetType().Name + '(' + _id.ToString() + ')';  }

		protected void Check(bool condition, string message = null) {
			if (!condition) throw new ApplicationException(message ?? "E4510-17: certificate resolver check.");
		}

		/// <summary>
		/// The message is routed through the event queue, so _messages is only changed by the
		/// ProcessJournal handler.
		/// </summary>
		protected void Journal(LogSeverity severity, Token message, params object[] data) {
			var template = Log.Create(severity).WithHeader(message).WithData(data);
			QueueEvent(new JournalEvent(template)); }

		/// <summary>
		/// Entering a state starts the work for that state; Domain performs no lookup and
		/// immediately reports a miss.
		/// </summary>
		protected override void OnEnterState(StateBase snew)
		{
			base.OnEnterState(snew);
			if (State is Inventory) LookupInventory();
			else if (State is Certificates) LookupCertificates();
			else if (State is ContactManager) LookupContactManager();
			else if (State is Domain) QueueEvent(new ReportContextEvent());
			else if (State is Repositories) LookupSearchRepositories();
			else if (State is CompletedState completed) CompleteWaiters(completed);
		}
		private void CompleteWaiters(CompletedState completed)
		{ 
			// Every pending waiter receives a result built by GetResult for the same completed
			// state.
			_searchwaiters.Complete((Exception)null, (e) => e.Result = GetResult(completed));
		}

		#region dispatch

		void ProcessSearch(SearchEvent e)
		{
			bool wait = false; Exception error = null;
			try
			{
				 if (State is Initial) { SetState(new Inventory()); wait = _searchwaiters.Enqueue(e); }
				 else if (State is SearchingState) { wait = _searchwaiters.Enqueue(e); }
				 else if (State is CompletedState completed) e.Result = GetResult(completed);
				 else throw new InvalidOperationException("E5001-21: can not search in state [" + State + "].");
			}
			catch (Exception ex) { error = ex; }      
			if (!wait) e.Complete(error);
		}

		void ProcessReportContext(ReportContextEvent e)
		{
			if (State is SearchingState)
			{
				// Example: Certificates reports a security context without a manifest, so
				// _security is set and _mentry stays null, and the code moves to Repositories,
				// skipping ContactManager and Domain.
				_security = _security ?? e.Credential; _mentry = _mentry ?? e.ManifestEntry;
				if (this._mentry is not null && this._security is not null) {
					Trace(Verbose, $"M5001-27: user {UserName.Quote()} resolved in state [{State}].");
					SetState(new Resolved());
				}
				else if (_security is null) {
					// With no credential yet, each searching state passes control to the next one;
					// a miss in Repositories ends in NotFound.
					if (State is Inventory) { SetState(new Certificates()); }
					else if (State is Certificates) { SetState(new ContactManager()); }
					else if (State is ContactManager) { SetState(new Domain()); }
					else if (State is Domain) { SetState(new Repositories()); }
					else SetState(new NotFound());
				}
				else if (_mentry is null) {
					// With a credential but no manifest entry, only the Certificates state still
					// continues, by moving to Repositories; any other state ends in NotFound.
					if (State is Certificates) { SetState(new Repositories()); }
					else SetState(new NotFound());
				}
			}
			else ReportUnhandledEvent(e);
		}

		void ProcessJournal(JournalEvent e)
		{
			_messages.Add(e.Message);
		}
		#endregion

		/// <summary>
		/// The returned task completes when the waiter is completed, either right away or once the
		/// state machine reaches a completed state.
		/// </summary>
		public Task<CertificateLookupResult> Search() {
			return QueueEvent(new SearchEvent()).Task; }

		/// <summary>
		/// Runs as async void, so every outcome, including failures, must be reported back as a
		/// queued event; otherwise the state machine would stay in Inventory.
		/// </summary>
		private async void LookupInventory()
		{
			try
			{
				var mentry = await this.Collections.ManifestCache.GetContactEntry(UserName);
				var result = await LoadCertificate(mentry);

				// A certificate that resolves to another user name throws here and is reported
				// through the general error branch.
				Check(result.UserName == UserName, "E4510-21: certificate username mismatch.");

				QueueEvent(new ReportContextEvent(result, mentry));
			}
			catch (FileNotFoundException) 
			{
				Journal(LogSeverity.Warning, $"W5001-26: user {UserName.Quote()} was not found in inventory.");
				QueueEvent(new ReportContextEvent()); 
			}
			catch (Exception ex) { 
				Journal(LogSeverity.Error, $"E4510-16: certificate inventory lookup error [{ex.GetType().Name}]: {ex.Message}", ex);
				QueueEvent(new ReportContextEvent(ex));
			}
		}

		private async void LookupCertificates()
		{
			try
			{
				var security = await this.Collections.Certificates.LookupContextAsync(UserName, null);
				// A null security context is still reported; it then counts as a miss and the
				// state moves on to ContactManager.
				if (security is null) { Journal(LogSeverity.Warning, "M5001-25: not found in local certificates."); }
				QueueEvent(new ReportContextEvent(security, null));
			}
			catch (Exception ex) {
				QueueEvent(new ReportContextEvent(ex));
			}
		}

		private void LookupContactManager()
		{
			IContactReference contact = null;
			// With no contact manager service, contact stays null and an empty report moves the
			// state forward.
			var contactmanager = this.Collections.TryGetService<IContactManager>();
			if (contactmanager is not null) {
				Trace(Verbose, $"R4997-14: user {UserName.Quote()} resolving at contacts-manager ...");
				contact = contactmanager.Lookup(UserName);
			}
			QueueEvent(new ReportContextEvent(contact)); 
		}

		private async void LookupSearchRepositories()
		{
			ReportContextEvent e = null;

			IRepositoryLocator[] repositories;
			// If the repository list cannot be built, an errored report is queued; since no
			// credential is found, this ends the search in NotFound.
			try { repositories = await GetSearchRepositories(); }
			catch (Exception ex) {
				Journal(LogSeverity.Error, $"E4510-16: search repositories lookup error [{ex.GetType().Name}]: {ex.Message}", ex);
				QueueEvent(new ReportContextEvent(ex)); return;
			}

			foreach (var repository in repositories)
			{
				try {
					e = await LookupRepository(repository);
					// Repositories are tried in order and the first one that yields an accepted
					// manifest ends the loop; a repository that throws is logged as a warning and
					// skipped.
					if (e is not null) break;
				}
				catch (Exception ex) {
					Warning(true, $"W5006-02: repository {repository.Location.Quote()} search request unsuccessful:", ex); 
				}
			}
			if (e is null) {
				Journal(LogSeverity.Warning, "W4512-18: manifest not found" + (repositories.Length > 0 ? " in repositories " + repositories.Select(r => r.Location).ToSeparatorList() : ", no repositories available") + "."); 
			}
			// When no repository produced a match, an empty report is queued so the Repositories
			// state moves to NotFound.
			e = e ?? new ReportContextEvent();
			QueueEvent(e);
		}

		private async Task<IRepositoryLocator[]> GetSearchRepositories()
		{
			var result = new OrderedSet<IRepositoryLocator>();
			
			bool istrustedname = NameValidation.IsQualifiedName(UserName);

			// A context found earlier can name its original repository through this attribute, and
			// that repository is searched first.
			object fromcredentials = _security?.GetAttribute("original-repository");
			IRepositoryLocator fromattribute = (fromcredentials as IRepositoryLocator);
			if (fromattribute is not null) result.Add(fromattribute);
			result.AddRange(SearchRepositories);
			
			var rpm = this.Collections.TryGetService<IRepositoryPreferences>();
			// Search repositories from preferences replace the default repository; the default is
			// used only when there is no preferences service.
			if (rpm is not null) { result.AddRange(await rpm.GetSearchRepositories()); }
			else {
				var defaultrepository = this.Collections?.DefaultRepository;
				if (defaultrepository is not null) result.Add(defaultrepository);
			}
			return result.ToArray();
		}

		private async Task<ReportContextEvent> LookupRepository(IRepositoryLocator repository)
		{
			ISecurityContext found = null;
			ReportContextEvent result = null;
			IManifestEntry mentry = null;
			ISecurityContext actor = this.Parameters.Security ?? this.Collections?.DefaultSecurity;
			// The only search anchor is the SHA-256 hash of the user name.
			var anchors = new byte[][] { this.UserName.ToSHA256() };
			Trace(Verbose, $"M4516-20: user {this.UserName.Quote()} search {anchors.Select(a => a.To20String()).ToSeparatorList()}");
			
			var searchresult = await new SearchTask(repository, actor).WithAnchors(anchors).Start();
			               
			Trace(Verbose, $"M4510-24: found {searchresult.Manifests.Length} manifest(s) at {repository.Location.Quote()} ...");
			foreach (var ph in searchresult.Manifests)
			{
				// mentry keeps the last entry examined, but a result is built only when found is
				// set, and the loop breaks at that point, so the returned pair always belongs
				// together.
				mentry = await this.Collections.ManifestCache.GetSearchEntry(ph.ContentKey); var manifest = mentry.Manifest;
				if (manifest is not null)
				{
					if (manifest.Template == ManifestKind.User)
					{
						found = await TryAcceptUserManifest(this.UserName, ph, mentry, repository);
						if (found is not null) {
							Trace(Verbose, $"M4512-18: user {this.UserName.Quote()} certificate [{found}] accepted."); break;
						}
					}
				}
			}
			if (found is not null && mentry is not null) {
				result = new ReportContextEvent(found, mentry);
			}
			return result;
		}

		private CertificateLookupResult GetResult(CompletedState completed)
		{
			// Security and ManifestEntry are copied even for NotFound, so a partial result, such
			// as a certificate without a manifest, is still returned.
			bool notfound = completed is NotFound; CertificateLookupResult result = new();
			result.Security = _security; result.ManifestEntry = _mentry;
			
			if (notfound)
			{
				// Journal messages above Information severity become exceptions, placed after a
				// leading CertificateUnresolvedException inside one AggregateException.
				var errors = _messages.SelectMany(GetMessageExceptions).ToList();
				var p = new CertificateUnresolvedException($"E5001-24: user {UserName.Quote()} certificate unresolved.");
				errors.Insert(0, p); result.Error = new AggregateException(errors); 
			}
			var enabled = Verbose || (notfound && ShowWarnings);
			var level = notfound ? LogSeverity.Warning : LogSeverity.Information;
			Trace(enabled, level, "M5104-10: user " + UserName.Quote() +
				" lookup " + completed + '.', result.Error);
			return result;
		}
		private IEnumerable<Exception> GetMessageExceptions(ILogMessageTemplate template)
		{
			// Only warnings and errors yield an exception; informational entries produce nothing.
			if (LogSeverity.Information < template.Severity)
				 yield return new ApplicationException(template.Header);
		}

		private async Task<ISecurityContext> LoadCertificate(IManifestEntry entry, IRepositoryLocator repository = null)
		{
			ISecurityContext security = await DORLERIACertificateLoader.LoadCertificate(Collections, entry, repository);
			return security;
		}

		private async Task<ISecurityContext> LoadCertificate_5014(IManifestEntry entry, IRepositoryLocator repository = null)
		{
			// Example: an entry with no manifest, or whose template is not User, throws
			// ApplicationException through Check before any stream is opened.
			var manifest = entry.Manifest; Check(manifest is not null, "E4510-19: manifest unavailable.");
			Check(manifest.Template == ManifestKind.User, "E4510-18: user-manifest expected.");
			
			var change = entry.Self.ExtractChange(new[] { "certificate.cer" });
			Check(change.IsUserVisible(), "E4510-20: certificate file " + "certificate.cer".Quote() + " not found.");

			var repos = new RepositoryLocatorList(true); repos.Add(repository);
			using var certsource = DORLERIAStreamFactory.OpenFile(change, repos); using Stream buffer = new MemoryStream();
			
            await certsource.CopyToAsync(buffer);
			// The buffer is rewound because CopyToAsync leaves its position at the end, and the
			// certificate must be read from the start.
			buffer.Position = 0; return this.Collections.Certificates.LoadCertificate(buffer);
		}

		private async Task<ISecurityContext> TryAcceptUserManifest(string username, PublicationManifestHeader ph, IManifestEntry mentry, IRepositoryLocator repository)
		{
			ISecurityContext result = null;
			try
			{
				// With a contact manager, the manifest is added to it and its returned context is
				// used; without one, the certificate is loaded directly from the entry and
				// repository.
				if (this.Collections.TryGetService<IContactManager>(out var contactmanager)) {
					result = await contactmanager.Add(mentry, false);
				}
				else {
					result = await LoadCertificate(mentry, repository);
				}
				Check(result is not null, $"E4514-15: certificate {username.Quote()} loading unsuccessful.");
				Check(result.UserName == username, "E4512-22: username mismatch.");
			}
			catch (Exception ex) { result = null; Warning(true, $"W4512-17: certificate {username.Quote()} from manifest-entry failed.", ex); }
			return result;
		}
	}
}
