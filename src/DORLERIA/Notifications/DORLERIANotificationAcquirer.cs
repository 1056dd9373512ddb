/*
 * Answers each notification info request with a single default info built from the event
 * arguments, after logging the event kind. The collection manager is required but is not read by
 * GetInfo.
 */
using System;
using System.Threading.Tasks;

using DORLERIA.Notifications.Abstract;

namespace DORLERIA.Notifications
{
	public class DORLERIANotificationAcquirer : INotificationAcquirer
	{
		public ICollectionManager Collections { get; }

		public DORLERIANotificationAcquirer(ICollectionManager collections)
		{
			this.Collections = collections ?? throw new ArgumentNullException(nameof(collections));
		}

		public Task<INotificationInfo[]> GetInfo(NotificationEventArgs args)
		{
			Common.Log.Restraint("U5092-14: TODO: GetInfo({0})!", new object[] { args.Kind });
			INotificationInfo info = new DefaultNotificationInfo(args);
			// The result is returned as an already completed task; no asynchronous work is done.
			return Task.FromResult<INotificationInfo[]>(new INotificationInfo[] { info });
		}

		private class DefaultNotificationInfo : NotificationInfoBase
		{
			public DefaultNotificationInfo(NotificationEventArgs args) : base(args)
			{
			}
		}
	}
}
