/*
 * Keeps notification records in a table keyed by event kind and instance, and serves read, insert
 * and receipt-status requests. ReadNotifications, Update and SetReceiptStatus wrap their arguments
 * in events and queue them through the DataSetMapper base. The handlers registered in the
 * constructor process them through ProcessUserRequest against the shared DS. Writes accept changes
 * and call SetDataSetModified only when a row actually changed. Reads build a DataView row filter
 * from a key/value dictionary and turn each matching row into a NotificationInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Diagnostics;
using System.Threading.Tasks;

using Common;

using DORLERIA.Interfaces;
using DORLERIA.Serialization;
using DORLERIA.Notifications.Tables;

namespace DORLERIA.Notifications
{
	public class DORLERIANotificationStore : DataSetMapper<NotificationsDataSet>, INotificationStore
	{
		public override IFileAccessor Accessor { get; }

		public DORLERIANotificationStore(IFileAccessor accessor)
		{
			// The caller supplies the file accessor for the dataset, and it must not be null.
			this.Accessor = accessor ?? throw new ArgumentNullException(nameof(accessor));

			AddHandler((ReadEvent e) => this.ProcessUserRequest(e, this.ProcessRead));
			AddHandler((UpdateEvent e) => this.ProcessUserRequest(e, this.ProcessUpdate));
			AddHandler((SetReceiptStatusEvent e) =>this.ProcessUserRequest(e, this.ProcessSetReceiptStatus));
		}

		/// <summary>
		/// Verbose tracing follows the class trace setting for this type.
		/// </summary>
		protected Boolean ShowVerbose => ClassTrace.IsTraceEnabled(typeof(DORLERIANotificationStore));

		protected override NotificationsDataSet CreateDataSet()
		{
			return new NotificationsDataSet();
		}

		private class ReadEvent : WaitableEventTaskBase<IReadOnlyDictionary<string, string>, INotificationInfo[]>
		{
			public ReadEvent(IReadOnlyDictionary<string, string> parameters) : base(parameters) { }
		}

		protected override void OnDataSetLoaded()
		{
			base.OnDataSetLoaded();
			Trace(ShowVerbose, $"M5095-09: notification loaded " +
				$"{this.DS.Notifications.Rows.Count.ToString()} record(s) from file.");
		}

		public Task<INotificationInfo[]> ReadNotifications(
			IReadOnlyDictionary<String, String> filters = null)
		{
			return this.QueueEvent(new ReadEvent(filters)).Task;
		}

		private class UpdateEvent : WaitableEventTaskBase<INotificationInfo, INotificationInfo>
		{
			public UpdateEvent(INotificationInfo parameters) : base(parameters) { }
		}
		public Task<INotificationInfo> Update(INotificationInfo info)
		{
			return this.QueueEvent(new UpdateEvent(info)).Task;
		}

		public Task<bool> SetReceiptStatus(string kind, string instance, NotificationReceiptStatus status)
    {
			return this.QueueEvent(new SetReceiptStatusEvent(kind, instance, status)).Task;
    }

		private bool ProcessUpdate(UpdateEvent e)
		{
			var parameters = e.Parameters;
			Boolean modified = false;

			// Find takes the composite key in primary-key order: kind first, then instance.
			var ri = DS.Notifications.Rows.Find(new Object[] { parameters.Kind, parameters.Instance });
			// A record that already exists under this key is left untouched; only a missing key
			// leads to an insert.
			if (ri == null)
			{
				ri = DS.Notifications.NewRow();
				ri["EventKind"] = parameters.Kind;
				ri["Instance"] = parameters.Instance;
				ri["Content"] = parameters.Content;
				ri["EventTime"] = EnsureEventTime(parameters.EventTime);
				// New records always start as Opened, whatever status the incoming info carries.
				ri["ReceiptStatus"] = NotificationReceiptStatus.Opened;
				ri["Actions"] = parameters.Actions;
				ri["Header"] = parameters.Header;
				ri["Body"] = parameters.Body;

				DS.Notifications.Rows.Add(ri);
				Trace(ShowVerbose, $"M5092-08: notification record ({parameters.Kind}, {parameters.Instance}) inserted.");
				modified = true;
			}
			if (modified)
			{
				DS.AcceptChanges();
				SetDataSetModified();
			}
			return true;
		}

		private DateTime EnsureEventTime(DateTime argument)
		{
			// An unset (default) event time is replaced by the current UTC time.
			return default(DateTime) == argument ? DateTime.UtcNow : argument;
		}

		private bool ProcessRead(ReadEvent e)
		{
			var view = new DataView(DS.Notifications);
			// A null filter dictionary yields a null RowFilter, and the view then shows every row.
			view.RowFilter = ConvertFilters(e.Parameters);
			e.Result = ConvertResults(view);
			return true;
		}

		private bool ProcessSetReceiptStatus(SetReceiptStatusEvent e)
		{
			var ri = DS.Notifications.Rows.Find(new Object[] { e.Kind, e.Instance });

			Boolean modified = false;

			if (ri != null)
			{
				// A null status is treated as Opened, as in NotificationInfo.
				var oldStatus = ri.IsNull("ReceiptStatus") ? NotificationReceiptStatus.Opened
					: (NotificationReceiptStatus)ri["ReceiptStatus"];
				// If the status is unchanged or the key is not found, nothing is written and the
				// result is false.
				if (oldStatus != e.Status)
				{
					Trace(true, LogSeverity.Information, $"M5096-11: @ProcessSetReceiptStatus: set {e.Status.ToString()}");
					ri["ReceiptStatus"] = e.Status;
					// The receipt time is stamped in UTC at the moment the status changes.
					ri["ReceiptTime"] = DateTime.UtcNow;
					modified = true;
				}
			}
			if (modified)
			{
				DS.AcceptChanges();
				SetDataSetModified();
			}

			e.Result = modified;
			return true;
		}

		private INotificationInfo[] ConvertResults(DataView view)
		{
			return view.Cast<DataRowView>().Select(ConvertResult).ToArray<INotificationInfo>();
		}

		private INotificationInfo ConvertResult(DataRowView row)
		{
			return new NotificationInfo(row);
		}

		private string ConvertFilters(IReadOnlyDictionary<string, string> dict)
		{
			string filter = null;
			if (dict != null)
			{
				// Each pair becomes one condition, and the conditions are joined with AND. For
				// example, EventKind "mail" and Instance "o'k" give "EventKind = 'mail' AND
				// Instance = 'o''k'", in dictionary enumeration order.
				filter = dict.Select(ConvertFilter).ToSeparatorList(" AND ");
			}
			return filter;
		}

		private string ConvertFilter(KeyValuePair<string, string> pair)
		{
			string filter;
			switch (pair.Key)
			{
				// The value must parse as a 32-bit integer or the read fails with an
				// ArgumentException.
				case "id":
					if (Int32.TryParse(pair.Value, out int outValue))
					{
						filter = $"ID = {outValue.ToString()}";
						break;
					}
					throw new ArgumentException("E5092-07: numeric value expected.");
				// Single quotes are doubled so the value stays one string literal inside the
				// filter expression.
				case "EventKind": filter = pair.Value is not null
					? $"EventKind = '{pair.Value.Replace("'", "''")}'"
					: throw new ArgumentException("E5092-09: argument required."); break;
				case "Instance":
					filter = pair.Value is not null
						? $"Instance = '{pair.Value.Replace("'", "''")}'"
					: throw new ArgumentException("E5092-10: argument required."); break;
				case "Status":
					// The status name is parsed case-insensitively and compared as the enum's
					// integer value.
					if (!Enum.TryParse<NotificationReceiptStatus>(pair.Value, ignoreCase: true, out var status))
						throw new ArgumentException("E5095-20: status filter invalid.");
					filter = $"ReceiptStatus = {((Int32)status).ToString()}";
					break;

				// Any other filter key makes the whole read fail.
				default: throw new NotSupportedException($"E5092-06: notification filter {pair.Key.Quote()} was not supported.");
			}
			return filter;
		}

		/// <summary>
		/// The event carries kind, instance and status as its own properties rather than as a
		/// single parameters object.
		/// </summary>
		private class SetReceiptStatusEvent : WaitableEventTaskBase<Boolean>
		{
			public String Kind { get; }
			public String Instance { get; }
			public NotificationReceiptStatus Status { get; }
			public SetReceiptStatusEvent(string kind, string instance, NotificationReceiptStatus status)
      {
				this.Kind = kind;
				this.Instance = instance;
				this.Status = status;
      }
		}

		private class NotificationInfo : INotificationInfo
		{
			public NotificationInfo(DataRowView row)
			{
				this.Kind = row["EventKind"] as String;
				this.Instance = row["Instance"] as String;
				this.Content = row["Content"] as String;
				// A database null event time maps to the default DateTime.
				this.EventTime = row["EventTime"] == DBNull.Value ? default(DateTime) : (DateTime)row["EventTime"];
				this.Header = row["Header"] as String;
				this.Body = row["Body"] as String;
				this.Actions = row["Actions"] as String;
				this.Status = row.Row.IsNull("ReceiptStatus") ? NotificationReceiptStatus.Opened : (NotificationReceiptStatus)row["ReceiptStatus"];
			}

			public string Kind { get; }
			public string Instance { get; }
			public string Content { get; }
			public DateTime EventTime { get; }
			public string Header { get; }
			public string Body { get; }
			public string Actions { get; }
			public NotificationReceiptStatus Status { get; }
			/// <summary>
			/// Records read from the store always report ShouldCapture as false.
			/// </summary>
			public Boolean ShouldCapture => false;
			public Object Parameters { get; }
		}
	}
}
