/*
 * Keeps per-subject service permissions in memory, backed by database procedures, and changes them
 * only inside handlers for events on the stateful object's queue. Public calls queue an event and
 * wait for it. A Set on a subject not yet loaded parks on that subject and triggers a load; once
 * the load finishes, the parked Sets are requeued and applied. Any new scope then queues a save
 * that writes only changed requestor rows. Permissions form a tree: subject, then service, then
 * requestor, which holds a set of scopes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using QUASADEX.Serialization;
using QUASADEX.Security.Schema;
using QUASADEX.Interfaces;
using QUASADEX.Handles;
using QUASADEX.Security.Abstract;
using Common;
using Common.Stateful;
using Common.Data;
using Security;

namespace QUASADEX.Security
	{
	internal class ServicePermissionManager : StatefulObject, IServicePermissionManager, IServicePermissionManagerConfiguration
		{ 
		/// <summary>
		/// Keyed by lower-cased subject name, so subject lookups ignore case while service and
		/// requestor keys stay case-sensitive.
		/// </summary>
		private Dictionary<string, SubjectEntry> _entries;

		public IDatabaseHandle Database { get; set; }


		public ServicePermissionManager()
			{
			_entries = new Dictionary<string, SubjectEntry>();

			AddHandler<SetEvent>(ProcessSet);
			AddHandler<CheckEvent>(ProcessCheck);
			
			AddHandler<LoadSubjectEvent>(ProcessLoadSubject);
			AddHandler<SaveSubjectEvent>(ProcessSaveSubject);
			}


		protected override bool ShowState => false;

		protected override bool ShowEvents => false;

		/// <summary>
		/// Both trace flags follow class tracing for this type, so enabling it turns on grant
		/// logging and check logging together.
		/// </summary>
		protected bool ShowPermissionControl => ClassTrace.IsTraceEnabled(typeof(ServicePermissionManager));

		protected bool ShowPermissionCheck => ClassTrace.IsTraceEnabled(typeof(ServicePermissionManager));


		protected void TraceSQL(DbCommandContext db)
			{
			Log.CreateDebug().
				WithHeader("[{0,-30}] {1}", this, "M4666-01: SPM procedure [" + db.Command.CommandText + "]:").
				WithData(db.ToDebugString()).
				Submit();
			}

		/// <summary>
		/// Returns boxed true when the requestor holds every listed scope for the service on the
		/// subject, otherwise null; at least one scope is required.
		/// </summary>
		public object Check(IPrincipalHandle requestor, string subject, string service, ServicePermissionCheckParameters p, params string[] scopes)
			{
			if (scopes.Length < 1)
				{
				throw new ArgumentException("E2627-16: SPM scopes argument required.");
				}

			return QueueEvent(new CheckEvent() { Requestor = ((ISecurityPrincipal)requestor).Name, Service = service, Subject = subject, Scopes = scopes, Origin = p?.Origin }).WaitAndValidate().Result;
			}

		public void Reset(IPrincipalHandle requestor, string subject)
			{
			QueueEvent(new ResetEvent() { Requestor = ((ISecurityPrincipal)requestor).Name, Subject = subject }).WaitAndValidate();
			}

		public void Set(IPrincipalHandle requestor, string subject, string service, params string[] scopes)
			{
			QueueEvent(new SetEvent() { Requestor = ((ISecurityPrincipal)requestor).Name, Service = service, Subject = subject, Scopes = scopes }).WaitAndValidate();
			}

		// Local dispatcher

		private void ProcessSet(SetEvent e)
			{
			// Example: two Sets arrive for subject "Bob" before any load. The first parks and
			// queues one LoadSubjectEvent, and the second only parks. After the load, both return
			// here, find the entry loaded and are applied.
			SubjectEntry entry = GetEntry(e.Subject, true); ;

			bool waiting = entry.EnqueueWaiter(e);

			if (!waiting)
				{
				if (entry.AddPermission(e.Service, e.Requestor, e.Scopes, false))
					{
					// The save runs as a separate queued event, and only when at least one scope
					// was new.
					QueueEvent(new SaveSubjectEvent(entry));
					}

				e.Complete(null);
				}
			}

		private void ProcessCheck(CheckEvent e)
			{
			// Check never triggers a load, so it sees only subjects already held in memory; an
			// unknown subject leaves Result null, meaning not granted.
			SubjectEntry entry = GetEntry(e.Subject, false); ;

			if (entry != null)
				{
				e.Result = entry.CheckPermission(e.Service, e.Requestor, e.Scopes) ? (object)true : null;
				}


			if (ShowPermissionCheck)
				{
				// Denials are logged as warnings and grants as debug.
				Log.Create((e.Result == null) ? LogSeverity.Warning : LogSeverity.Debug).
					WithHeader("M2627-15: SPM check subject " + e.Subject.Quote() + " requestor " + e.Requestor.Quote() + " " + ((e.Result == null) ? "not granted" : "granted") + ":").
					WithFormattedData(new { e.Subject, e.Requestor, Scopes = e.Scopes.ToSeparatorList(), OriginType = e.Origin?.GetType()?.Name, e.Origin }).
					WithStackTrace().
					Submit();
				}

			e.Complete(null);
			}

		private void ProcessLoadSubject(LoadSubjectEvent e)
			{
			Exception error = null;

			SubjectEntry entry = e.Subject;

			try
				{
				LoadSubject(entry);
				}
			catch (Exception x)
				{
				error = x;
				Warning(true, "W4663-08: SPM error @ProcessLoadSubject:", x);
				}

			// SetLoaded runs even after a failed load, so parked Sets are released rather than
			// left waiting; they then apply to whatever rows were read.
			entry.SetLoaded(error);
			}

		private void ProcessSaveSubject(SaveSubjectEvent e)
			{
			SubjectEntry entry = e.Subject;

			try
				{
				SaveSubject(entry);
				}
			catch (Exception x)
				{
				Warning(true, "W4663-08: SPM error @ProcessLoadSubject:", x);
				}
			}

		// IO

		private DbCommandContext OpenDatabase()
			{
			return new DbCommandContext(Database.GetConnection(), true);
			}

		private void LoadSubject(SubjectEntry subject)
			{
			using (DbCommandContext db = OpenDatabase())
				{
				db.PrepareProcedure("DIGID_P_ServicePermissionRead");

				db.AddParameter("SubjectName", subject.Key);

				TraceSQL(db);

				using (IDataReader dataReader = db.Command.ExecuteReader())
					{
					while (dataReader.Read())
						{
						string id = dataReader.ReadString(1);
						string requestor = dataReader.ReadString(2);
						// Columns 1 to 3 hold service, requestor and comma-joined scopes, matching
						// the join SaveSubject writes.
						string[] scopes = dataReader.ReadString(3).Split(',');

						// Loaded permissions pass forloading, so they are not marked dirty and are
						// not written back.
						subject.AddPermission(id, requestor, scopes, true);
						}
					}
				}
			}

		private void SaveSubject(SubjectEntry subject)
			{
			// One timestamp is shared by every row written in this save.
			DateTime timestamp = UniqueTimeSource.GetUniqueTime();

			using (DbCommandContext db = OpenDatabase())
				{
				db.PrepareProcedure("DIGID_P_ServicePermissionWrite");

				db.AddDateTimeParameter("Timestamp", timestamp);
				db.AddParameter("SubjectName", subject.Key);

				// Prepare parameters and reusable command.

				IDbDataParameter pservice = db.AddParameter("ServiceName", null);
				IDbDataParameter prequestor = db.AddParameter("RequestorName", null);
				IDbDataParameter pscopes = db.AddParameter("Scopes", null);

				foreach (ServiceEntry service in subject.Services)
					{
					pservice.Value = service.ServiceName;

					// Only requestors changed since the last load or save are written. Each is
					// marked clean right after its own row succeeds, so a failure part way through
					// leaves the rest dirty for a later save.
					foreach (RequestorEntry requestor in from r in service.Requestors where r.IsDirty select r)
						{
						prequestor.Value = requestor.Requestor;
						pscopes.Value = requestor.Scopes.ToSeparatorList(",");

						TraceSQL(db);

						db.Command.ExecuteNonQuery();

						requestor.IsDirty = false;
						}
					}
				}
			}

		private void ReportPermissionAdded(SubjectEntry sentry, RequestorEntry rentry, object scope)
			{
			if (ShowPermissionControl)
				{
				Trace(true, String.Format("M2627-14: SPM subject {0} service {1} granted scope ({2}).", sentry.Key.Quote(), rentry.Requestor.Quote(), scope), Log.GetStackTrace());
				}
			}

		private SubjectEntry GetEntry(string subjectkey, bool createif)
			{
			// Lower-cased with the current culture before both lookup and insert.
			subjectkey = subjectkey.ToLower();

			if (!_entries.TryGetValue(subjectkey, out SubjectEntry entry) && createif)
				{
				entry = new SubjectEntry(this, subjectkey);
				_entries.Add(subjectkey, entry);
				}

			return entry;
			}


		private class RequestorEntry
			{
			private HashSet<string> _scopes;

			public string Requestor {get;}

			public bool IsDirty { get; set;}

			public IEnumerable<string> Scopes => _scopes;

			public ServiceEntry Service { get; }

			public RequestorEntry(ServiceEntry parent, string requestor)
				{
				Requestor = requestor;
				Service = parent;
				_scopes = new HashSet<string>();
				}

			public bool AddPermission(string scope)
				{
				return _scopes.Add(scope);
				}

			public bool AddPermissions(IEnumerable<string> scopes, bool forloading = false)
				{
				bool any = false;

				foreach (string scope in scopes)
					{
					// The non-short-circuit | keeps adding every scope even after one was already
					// new.
					any = any | _scopes.Add(scope);
					}

				// Scopes added while loading leave IsDirty unchanged.
				if (any && !forloading)
					{
					IsDirty = true;
					}

				return any;
				}

			public bool HasScope(object scope) => _scopes.Contains(scope);
			}

		private class ServiceEntry
			{
			private Dictionary<string, RequestorEntry> _permissions;




			public IEnumerable<RequestorEntry> Requestors => _permissions.Values;

			public SubjectEntry Subject { get; }

			public string ServiceName { get; }


			public ServiceEntry(SubjectEntry subject, string servicename)
				{
				Subject = subject;
				ServiceName = servicename;

				_permissions = new Dictionary<string, RequestorEntry>();
				}


			public bool AddPermission(string requestor, string[] scopes, bool forloading)
				{
				bool result;

				if (!_permissions.TryGetValue(requestor, out RequestorEntry entry))
					{
					entry = new RequestorEntry(this, requestor);

					_permissions.Add(requestor, entry);
					}

				result = entry.AddPermissions(scopes, forloading);

				return result;
				}

			public bool CheckPermission(string requestor, string[] scopes)
				{
				RequestorEntry entry;
				bool found = false;

				// An empty scope list never grants; otherwise every requested scope must be
				// present. For example, holding read and write grants a check for read but not one
				// for read plus delete.
				if (scopes.Any())
					{
					if (_permissions.TryGetValue(requestor, out entry))
						{
						if (!scopes.Any(q => !entry.HasScope(q)))
							{
							found = true;
							}
						}
					}

				return found;
				}
			}

		private class SubjectEntry
			{

			private Dictionary<string, ServiceEntry> _services;

			private WaitableEventQueue<SPMMethodEvent> _loadwaiters;

			private bool _wasloaded;
			private bool _isloading;

			public ServicePermissionManager Parent { get; }

			public string Key { get; }

			public IEnumerable<ServiceEntry> Services => _services.Values;

			public SubjectEntry(ServicePermissionManager parent, string key)
				{
				Key = key;
				Parent = parent;

				_services = new Dictionary<string, ServiceEntry>();
				_loadwaiters = new WaitableEventQueue<SPMMethodEvent>();
				}

			public bool EnqueueWaiter(SPMMethodEvent e)
				{
				bool result;

				// Until the first load completes, the event is parked, and _isloading ensures only
				// one LoadSubjectEvent is queued.
				if (!_wasloaded)
					{
					result = _loadwaiters.Enqueue(e);

					if (!_isloading)
						{
						Parent.QueueEvent(new LoadSubjectEvent(this));
						_isloading = true;
						}
					}
				else
					{
					// false tells ProcessSet to apply the change immediately.
					result = false;
					}

				return result;
				}

			public bool AddPermission(string service, string requestor, string[] scopes, bool forloading)
				{
				if (!_services.TryGetValue(service, out ServiceEntry entry))
					{
					entry = new ServiceEntry(this, service);
					_services.Add(service, entry);
					}

				return entry.AddPermission(requestor, scopes, forloading);
				}

			public bool CheckPermission(string service, string requestor, string[] scopes)
				{
				bool found = false;
				if (_services.TryGetValue(service, out ServiceEntry entry))
					{
					found = entry.CheckPermission(requestor, scopes);
					}

				return found;
				}

			public void SetLoaded(Exception error)
				{
				// The guard makes repeated calls harmless; parked events are requeued through the
				// manager so they run again through their normal handler.
				if (!_wasloaded)
					{
					_isloading = false;
					_wasloaded = true;
					_loadwaiters.Requeue((e) => Parent.QueueEvent(e));
					}
				}
			}

		/// <summary>
		/// Carries a public call's data to its handler; Requestor is the calling principal's Name.
		/// </summary>
		protected abstract class SPMMethodEvent : WaitableEventBase
			{
			public string Requestor;

			public string Service;

			public string Subject;

			public string[] Scopes;
			}

		protected class CheckEvent : SPMMethodEvent
			{
			public object Origin;

			public object Result;
			}

		protected class ResetEvent : SPMMethodEvent
			{
			}

		protected class SetEvent : SPMMethodEvent
			{
			}

		private class SaveSubjectEvent : EventBase
			{
			public SubjectEntry Subject { get; }

			public SaveSubjectEvent(SubjectEntry subject)
				{
				Subject = subject;
				}
			}

		private class LoadSubjectEvent : EventBase
			{
			public SubjectEntry Subject;

			public LoadSubjectEvent(SubjectEntry subject)
				{
				Subject = subject;
				}
			}
		}
	}
