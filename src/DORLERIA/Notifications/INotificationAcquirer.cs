/*
 * Turns a raised notification into zero or more infos.
 */
using System.Threading.Tasks;
using DORLERIA.Notifications.Abstract;

namespace DORLERIA.Notifications
	{
	public interface INotificationAcquirer
		{ 
		Task<INotificationInfo[]> GetInfo(NotificationEventArgs args);
		}

	}
