/*
 * Base for notification infos, built from event args. It copies Kind and EventTime directly.
 * Instance and Content are kept only when they are strings; any other type becomes null. The
 * virtual getter-only members return defaults unless a subclass overrides them.
 */
using System;


namespace DORLERIA.Notifications.Abstract
	{
	public abstract class NotificationInfoBase : INotificationInfo
		{


		public string Kind { get; }


		public string Instance { get; }


		public string Content { get; }


		public DateTime EventTime { get; }


		public virtual string Header { get; }


		public virtual string Body { get; }


		public virtual string Actions { get; }

		public virtual object Parameters { get; }

		public virtual NotificationReceiptStatus Status { get; }


		public virtual bool ShouldCapture { get; }


		public NotificationInfoBase(NotificationEventArgs args)
			{
			Kind = args.Kind;
			Instance = args.Instance as string;
			Content = args.Content as string;
			EventTime = args.EventTime;
			}


		/// <summary>
		/// Returns the runtime subclass name, not any notification data.
		/// </summary>
		public override string ToString() => GetType().Name;
		}
	}
