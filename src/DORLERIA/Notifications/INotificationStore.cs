/*
 * Asynchronous store for notification infos: update, set receipt status by kind and instance, and
 * read with optional string filters.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DORLERIA.Notifications
	{
	public interface INotificationStore
		{
		Task<INotificationInfo> Update(INotificationInfo info);

		Task<bool> SetReceiptStatus(string kind, string instance, NotificationReceiptStatus status);

		Task<INotificationInfo[]> ReadNotifications(IReadOnlyDictionary<string, string> filters = null);
		}
	}
