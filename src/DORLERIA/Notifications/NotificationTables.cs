/*
 * Defines the notification dataset and its single table. The table's primary key is event kind
 * plus instance, and its receipt status is stored as the enum type and must not be null.
 */
using System;
using System.Data;

using DORLERIA.Notifications;

namespace DORLERIA.Notifications
{
	public class NotificationsDataSet : System.Data.DataSet
	{
		public DORLERIA.Notifications.Tables.NotificationTable Notifications { get; }

		public NotificationsDataSet() : base("NotificationsDataSet")
		{
			this.Tables.Add(this.Notifications = new DORLERIA.Notifications.Tables.NotificationTable());
		}
	}
}

namespace DORLERIA.Notifications.Tables
{
	/// <summary>
	/// DataTable to capture Notification Administrative information.
	/// </summary> 
	public class NotificationTable : DataTable
	{
		public NotificationTable() : base("Notifications")
		{
			var c1 = this.Columns.Add("EventKind", typeof(String));
			// Instance gets no explicit null rule here; being part of the primary key makes it
			// non-null.
			c1.AllowDBNull = false;

			var c2 = this.Columns.Add("Instance", typeof(String));
			this.Columns.Add("Content", typeof(string));

			this.Columns.Add("EventTime", typeof(DateTime));
			var c3 = this.Columns.Add("ReceiptStatus", typeof(NotificationReceiptStatus));
			c3.AllowDBNull = false;

			this.Columns.Add("ReceiptTime", typeof(DateTime));
			this.Columns.Add("Header", typeof(String));
			this.Columns.Add("Body", typeof(String));
			this.Columns.Add("Actions", typeof(String));

			// Setting the key makes kind and instance unique together, and Rows.Find takes them in
			// this order.
			this.PrimaryKey = new DataColumn[] { c1, c2 };
		}

		/// <summary>
		/// Test method for adding a notification manually.
		/// </summary>
		public DataRow AddNotification(string eventKind, string instance, string content, DateTime eventTime, string receiptStatus)
		{
			// The row is added without AcceptChanges, so it stays in the Added state.
			var r = this.NewRow();
			r["EventKind"] = eventKind;
			r["Instance"] = instance;
			r["Content"] = content;
			r["EventTime"] = eventTime;
			r["ReceiptStatus"] = receiptStatus;
			this.Rows.Add(r);
			return r;
		}
	}
}
