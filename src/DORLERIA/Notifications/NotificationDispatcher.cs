/*
 * Routes notifications through a single queued dispatcher. Raise wraps a kind, instance and
 * content in event args and passes them to every RawEvent handler. It then finds the acquirers
 * whose wildcard filters match the kind and asks each one for notification infos. Each returned
 * info is queued again and delivered to AppEvent handlers. Registrations, raises and deliveries
 * travel as event objects through the StatefulObject queue to the Process methods wired in the
 * constructor, while _syncroot guards the handler delegates, acquirer tables and compiled filter
 * map. Translate queries matching acquirers directly, bypassing the queue and all handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

using Common;
using Common.Stateful;

using static System.Array;

using DORLERIA.Notifications.Abstract;


namespace DORLERIA.Notifications
	{
	public class NotificationDispatcher : Common.Stateful.StatefulObject
		{
		/// <summary>
		/// Derives from EventBase rather than a waitable base, so the RawEvent add and remove
		/// accessors give the caller nothing to await.
		/// </summary>
		private class RegisterHandlerEvent : StatefulObject.EventBase
			{
			public NotificationEventHandler Handler { get; }
			public bool Unregister { get; }
			public RegisterHandlerEvent(NotificationEventHandler value, bool unregister) 
				{
				Handler = value;
				Unregister = unregister;
				}
			}


		/// <summary>
		/// Waitable, so RegisterAcquirer returns the event's task. Unregister true turns the
		/// request into a removal, and the filter is then ignored.
		/// </summary>
		private class RegisterAcquirerEvent : Common.Stateful.StatefulObject.WaitableEventTaskBase<int>
			{
			public INotificationAcquirer Acquirer { get; }
			public bool Unregister { get; }
			public string Filter { get; }

			public RegisterAcquirerEvent(INotificationAcquirer acquirer, bool unregister, string filter)
				{
				Acquirer = acquirer;
				Unregister = unregister;
				Filter = filter;

				
				}
			}


		private class UnRegisterAcquirerEvent : Common.Stateful.StatefulObject.WaitableEventTaskBase<int>
			{
			public INotificationAcquirer Acquirer { get; }

			public UnRegisterAcquirerEvent(INotificationAcquirer acquirer)
				{
				Acquirer = acquirer;
				}
			}

		/// <summary>
		/// The task of this event is what Raise returns. ProcessRaise or the acquisition
		/// continuation calls Complete on it.
		/// </summary>
		private class RaiseEvent : Common.Stateful.StatefulObject.WaitableEventTaskBase<NotificationEventArgs,int>
			{
			public RaiseEvent(NotificationEventArgs parameters) : base(parameters) { }
			}

		/// <summary>
		/// One event is queued per acquired info, so each info reaches AppEvent handlers as a
		/// separate queued step.
		/// </summary>
		private class AcquiredEvent : Common.Stateful.StatefulObject.EventBase
			{
			public INotificationInfo Info { get; }
			public RaiseEvent Trigger { get; }

			public AcquiredEvent(RaiseEvent e, INotificationInfo info)
				{
				Info = info;
				Trigger = e;
				}
			}


		private class ClearEvent : Common.Stateful.StatefulObject.WaitableEventTaskBase<int>
			{ }



		/// <summary>
		/// Receives every raised event's args before acquisition. It is only read or changed under
		/// _syncroot.
		/// </summary>
		private NotificationEventHandler _rawevent;
		/// <summary>
		/// Receives each acquired info. The AppEvent accessors change it directly under _syncroot,
		/// without going through the queue.
		/// </summary>
		private NotificationInfoHandler _appevent;

		/// <summary>
		/// Both tables are kept in step under _syncroot. _rxindex maps the number in a regex group
		/// name such as Q3 back to the entry.
		/// </summary>
		private readonly Dictionary<INotificationAcquirer, AcquirerEntry> _acquirers;
		private readonly Dictionary<int, AcquirerEntry> _rxindex;
		/// <summary>
		/// One combined pattern for all filters. It is rebuilt whenever an acquirer is removed or
		/// its filter changes.
		/// </summary>
		private Regex _acquirermap;
		/// <summary>
		/// Only ever incremented, so indexes start at 1 and are never reused after a removal.
		/// </summary>
		private int _lastacquirer;


		/// <summary>
		/// Private, so the static Instance is the only dispatcher. The lock is required because
		/// BuildAcquirerMap throws unless _syncroot is held; with no acquirers the initial map is
		/// just "^".
		/// </summary>
		private NotificationDispatcher()
			{
			_rxindex = new Dictionary<int, AcquirerEntry>();
			_acquirers = new Dictionary<INotificationAcquirer, AcquirerEntry>();
			AddHandler<RegisterHandlerEvent>(ProcessRegisterHandler);
			AddHandler<RegisterAcquirerEvent>(ProcessRegisterAcquirer);
			AddHandler<UnRegisterAcquirerEvent>(ProcessUnRegisterAcquirer);
			AddHandler<RaiseEvent>(ProcessRaise);
			AddHandler<AcquiredEvent>(ProcessAcquired);
			AddHandler<ClearEvent>(ProcessClear);

			lock (this._syncroot)
				{
				BuildAcquirerMap();
				}

			}


		public static event NotificationEventHandler RawEvent
			{
			add { NotificationDispatcher.Instance.QueueEvent(new NotificationDispatcher.RegisterHandlerEvent(value, false)); }
			remove { NotificationDispatcher.Instance.QueueEvent(new NotificationDispatcher.RegisterHandlerEvent(value, true)); }
			}


		public static event NotificationInfoHandler AppEvent
			{
			add { NotificationDispatcher.Instance.RegisterAppEventHandler(value, false); }
			remove { NotificationDispatcher.Instance.RegisterAppEventHandler(value, true);}
			}


		/// <summary>
		/// Runs synchronously on the caller's thread, unlike RawEvent subscriptions, which are
		/// applied when the queued event is processed.
		/// </summary>
		void RegisterAppEventHandler(NotificationInfoHandler value, bool unregister)
			{
			lock(this._syncroot)
				{
				if (!unregister)
					this._appevent += value;
				else
					this._appevent -= value;
				}
			}

		/// <summary>
		/// Guards _rawevent, _appevent, both acquirer tables and _acquirermap.
		/// </summary>
		private object _syncroot = new object();


		protected override bool ShowEvents => false;

		protected bool Verbose => ClassTrace.IsTraceEnabled(typeof(NotificationDispatcher));


		/// <summary>
		/// Logs only when condition is true, so passing Verbose limits output to when class tracing
		/// is enabled.
		/// </summary>
		private static void Trace(bool condition, LogSeverity severity, string message)
			{
			if(condition)
				Log.Create(severity).WithHeader("[{0,-30}] {1}", nameof(NotificationDispatcher), message).Submit();
			}
			

#pragma warning disable IDE1006

		/// <summary>
		/// The returned task finishes after the raw handlers have run and every matching acquirer's
		/// work has ended. If nothing matches, it finishes as soon as the event is processed. Any
		/// caught error is passed to Complete.
		/// </summary>
		public static Task Raise(string kind, object instance = null, object content = null)
			{
			if(kind == null)
				throw new ArgumentNullException(nameof(kind));

			var args = new NotificationEventArgs(kind, instance, content);

			var e = Instance.QueueEvent(new RaiseEvent(args));

			return e.Task;
			}


		/// <summary>
		/// Calling it again for the same acquirer only replaces its filter. The filter uses * for
		/// any run of characters and ? for one character, and must match the whole kind.
		/// </summary>
		public static Task RegisterAcquirer(INotificationAcquirer acquirer, string filter, bool unregister)
			{
			var e = Instance.QueueEvent(new RegisterAcquirerEvent(acquirer, unregister, filter));
			return e.Task;
			}


		/// <summary>
		/// Matching acquirers are called directly and in parallel, and null results count as empty.
		/// For example, results [a, b] and null give [a, b]. Unlike ProcessRaise, no handlers run
		/// and no default info is made, and an acquirer exception propagates through the awaited
		/// WhenAll.
		/// </summary>
		public static async Task<INotificationInfo[]> Translate(string kind, object instance = null, object content = null)
			{
			if(kind == null)
				throw new ArgumentNullException(nameof(kind));

			var args = new NotificationEventArgs(kind, instance, content);
			var entries = Instance.GetMatchingEntries(kind);
			
			var result = (await Task.WhenAll(entries
				.Select(e => e.Acquirer.GetInfo(args))))
				.SelectMany(e => e ?? Empty<INotificationInfo>())
				.ToArray();

			return result;
			}

		public static Task UnRegisterAcquirer(INotificationAcquirer acquirer)
			{
			var e = Instance.QueueEvent(new UnRegisterAcquirerEvent(acquirer));
			return e.Task;
			}


		public static Task Clear()
			{
			var e = Instance.QueueEvent(new ClearEvent());
			return e.Task;
			}


		/// <summary>
		/// A known acquirer keeps its index, and the map is rebuilt only when the filter actually
		/// changes. A new acquirer registered with a null filter gets an entry but no pattern
		/// group, so it never matches.
		/// </summary>
		private void ProcessRegisterAcquirer(RegisterAcquirerEvent e)
			{
			if (e.Unregister)
				{
				RemoveAcquirer(e.Acquirer);
				return;
				}

			lock (this._syncroot)
				{
				AcquirerEntry entry;

				if (!_acquirers.TryGetValue(e.Acquirer, out entry))
					{
					entry = new AcquirerEntry(++this._lastacquirer, e.Acquirer);

					_acquirers.Add(e.Acquirer, entry);
					_rxindex.Add(entry.Index, entry);
					}

				if (entry.Filter != e.Filter)
					{
					entry.Filter = e.Filter;
					BuildAcquirerMap();
					}
				}
			}

		private void ProcessUnRegisterAcquirer(UnRegisterAcquirerEvent e)
			{
			RemoveAcquirer(e.Acquirer);
			}

		/// <summary>
		/// Unknown acquirers are ignored. After a removal the map is rebuilt so the stale Q group
		/// disappears.
		/// </summary>
		private void RemoveAcquirer(INotificationAcquirer acquirer)
			{
			lock (this._syncroot)
				{
				AcquirerEntry entry;

				if (_acquirers.TryGetValue(acquirer, out entry))
					{
					_rxindex.Remove(entry.Index);
					_acquirers.Remove(acquirer);

					BuildAcquirerMap();
					}
				}
			}


		private void ProcessRegisterHandler(RegisterHandlerEvent e)
			{
			lock (this._syncroot)
				{
				if (!e.Unregister)
					this._rawevent += e.Handler;
				else
					this._rawevent -= e.Handler;
				}
			}
	
		
		/// <summary>
		/// Raw handlers run first and synchronously. An exception from them lands in the catch
		/// block, skips acquisition and is passed to Complete. Kinds with no matching acquirer get
		/// a BasicNotificationInfo only when they start with "dorleria:" or "chat:"; for example,
		/// "chat:join" is delivered to AppEvent and "news:x" only produces a warning.
		/// </summary>
		private void ProcessRaise(RaiseEvent e)
			{
			Exception error = null;
			bool isAsync = false;

			var kind = e.Parameters.Kind;

			try
				{
				InvokeGeneralHandler(e);

				var entries = GetMatchingEntries(kind);

				if(entries.Count > 0)
					{
					Trace(true, $"M5094-07: kind {kind.Quote()} found {entries.Count} acquirers ...");

					// AcquisitionWork catches acquirer failures itself. The continuation then
					// completes e with t.Exception, which is null when every task ran to
					// completion.
					Task.WhenAll(entries.Select(a => AcquisitionWork(a, e)))
						.ContinueWith(t => 
							{ 
							Trace(true, $"M5094-07: acquisition tasks completed.");
							e.Complete(t.Exception); 
							});					
					isAsync = true;
					}
				else if (ShouldUseDefaultInfo(kind))
					QueueEvent(new AcquiredEvent(e, new BasicNotificationInfo(e.Parameters)));
				else
					Warning(true, $"M5094-13: notification acquirer for {kind.Quote()} unavailable.");
				}

			catch (Exception ex) 
				{
				Warning(true, "W5115-03: notification dispatch acquisition error:", ex);
				error = ex;
				}

			// When acquisition is pending, isAsync is set and the continuation completes e
			// instead.
			if (!isAsync)
				e.Complete(error);

			}


		/// <summary>
		/// The map starts with ^ and every branch is optional, so Match always succeeds. Each
		/// branch either fills its Q group or takes the empty alternative, so one pass reports
		/// every matching filter. Example: with filters mail:* (1) and chat:? (2), the kind
		/// "mail:inbox" fills only Q1 and yields entry 1. Group 0 is skipped because its name does
		/// not start with Q.
		/// </summary>
		private List<AcquirerEntry> GetMatchingEntries(string kind)
			{
			var entries = new List<AcquirerEntry>();

			Match m;


			lock(this._syncroot)
				{
				m = _acquirermap.Match(kind);

				if (m.Success)
					{
					foreach(Group g in m.Groups)
						{
						if(g.Success && (g.Name?.StartsWith("Q") ?? false))
							{
							// Group names are built as Q plus the entry index in MakeRegex, so the
							// rest of the name always parses as an int.
							var index = int.Parse(g.Name.Substring(1));
							AcquirerEntry entry;
							if(_rxindex.TryGetValue(index, out entry))
								entries.Add(entry);
							}
						} 
					}
				}


			return entries;
			}


		/// <summary>
		/// The delegate is copied under the lock and invoked outside it, so handler code never runs
		/// while _syncroot is held. A handler exception is caught here and only traced when
		/// Verbose, so it never reaches the Raise caller's task.
		/// </summary>
		private void ProcessAcquired(AcquiredEvent e)
			{
			Exception error = null;
			NotificationInfoHandler target = null;
			

			try
				{
				lock (this._syncroot)
					target = this._appevent;

				if (target != null)
					target(this, e.Info);

				}
			catch (Exception ex)
				{
				error = ex;
				}
			finally
				{
				Trace(this.Verbose, (error == null ? LogSeverity.Information : LogSeverity.Warning),
					"R5094-09: notification " + e.Info.Kind.Quote() + " info dispatch " 
					+ (error == null ? (target == null ? "NO handler" : "forwarded") : "failed") + ":", error);
				}


			}


		private void ProcessClear(ClearEvent e)
			{

			}


		/// <summary>
		/// The sender is null for raw handlers. The delegate is copied under the lock and invoked
		/// outside it so subscription changes don't block on handler code.
		/// </summary>
		private void InvokeGeneralHandler(RaiseEvent e)
			{
			var args = e.Parameters;

			NotificationEventHandler target = null;
			
			lock (this._syncroot)
				target = _rawevent;

			if (target != null)
				{
				Trace(this.Verbose, LogSeverity.Information, "M5093-01: RAISE (" + args.Kind + ", " + args.Instance?.ToString() + ") ...");

				target(null, args);
				}
			else
				Trace(this.Verbose, LogSeverity.Information, "W5093-02: RAISE (" + args.Kind + ", " + args.Instance?.ToString() + ") NO LISTENER.");
			}


		/// <summary>
		/// Returns true only when at least one info was queued. Failures are caught and logged, so
		/// one broken acquirer does not stop the others or fault the WhenAll in ProcessRaise.
		/// </summary>
		private async Task<bool> AcquisitionWork(AcquirerEntry a, RaiseEvent e)
			{
			bool forwarded = false;

			try
				{
				var infos = await a.Acquirer.GetInfo(e.Parameters); 

				if (infos != null && infos.Length > 0)
					{
					foreach (var ni in infos)
						QueueEvent(new AcquiredEvent(e, ni));
					
					forwarded = true;
					}

				}
			catch (Exception exi)
				{
				this.Warning(true, "W5094-08: DORLERIA notification " + e.Parameters.Kind.Quote() + " acquisition [" 
					+ a.Acquirer.GetType().Name + "] failed:", exi);
				}


			return forwarded;
			}

		/// <summary>
		/// Each filter becomes a zero-width lookahead anchored with $, so it must match the whole
		/// kind. The empty alternative after it lets matching continue to the next filter. OfType
		/// drops the null patterns from entries without filters.
		/// </summary>
		private void BuildAcquirerMap()
			{
			if (!System.Threading.Monitor.IsEntered(this._syncroot))
				throw new InvalidOperationException("E5116-03: lock required.");

			// With no entries or all filters null this becomes "^", which matches any kind but sets
			// no Q group. Example: filters "mail:*" (index 1) and "chat:?" (index 2) give
			// ^(?:(?=(?<Q1>mail:.*)$)|)(?:(?=(?<Q2>chat:.)$)|).
			this._acquirermap = new Regex("^" + string.Concat(this._acquirers.Values.Select(MakeRegex).OfType<string>().Select(s => "(?:(?=" + s + "$)|)")));
			
			Trace(this.Verbose, "M5094-06: BuildAcquirerMap with " + _acquirers.Count + " entries:", this._acquirermap.ToString());
			}


		/// <summary>
		/// For example, filter "mail:*" with index 1 becomes (?&lt;Q1&gt;mail:.*). A null filter
		/// returns null and contributes no group.
		/// </summary>
		private string MakeRegex(AcquirerEntry entry)
			{
			string s = null;

			string filter = entry.Filter;

			if(filter != null && IsValidRegex(filter))
				{

				s = Regex.Replace(filter, @"\*|\?", m =>
					{
					switch (m.Value)
						{

						case "*": return ".*";
						case "?": return ".";
						default: return m.Value;
						}

					});

				s = @"(?<Q" + entry.Index.ToString() + ">" + s + ")";
				}

			return s;
			}


		private bool IsValidRegex(string filter)
			{
			return true;
			}


		/// <summary>
		/// Index is fixed for the entry's lifetime. Filter is changed only under _syncroot.
		/// </summary>
		private class AcquirerEntry
			{
			public int Index { get; }
			public string Filter { get; set; }
			public INotificationAcquirer Acquirer { get; }

			public AcquirerEntry(int index, INotificationAcquirer acquirer)
				{
				Index = index;
				Acquirer = acquirer;
				}
			}


		/// <summary>
		/// Prefix test that decides whether a kind with no acquirer still produces a basic info. It
		/// is case-sensitive, so "Chat:x" does not qualify.
		/// </summary>
		private bool ShouldUseDefaultInfo(string kind)
			{
			return kind.StartsWith("dorleria:") || kind.StartsWith("chat:");
			}

		/// <summary>
		/// Overrides nothing, so Header, Body, Actions and Parameters are null and ShouldCapture is
		/// false. Only the kind, time and string instance and content carry over.
		/// </summary>
		private class BasicNotificationInfo : NotificationInfoBase
			{
			public BasicNotificationInfo(NotificationEventArgs args) : base(args) { }
			}


		/// <summary>
		/// Created once during type initialization, on first use of any static member, and shared
		/// by all the static entry points.
		/// </summary>
		private static NotificationDispatcher Instance { get; } = new NotificationDispatcher();


#pragma warning restore IDE1006
		}

	}
