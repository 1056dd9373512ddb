/*
 * Holds a fixed private array of collection-related interface and class types, including the
 * notification dispatcher and mount parameters. Its constructor does nothing and the class exposes
 * no members.
 */
using System;

namespace DORLERIA.Configuration.Components
	{
	internal class DORLERIA_COLLECTIONS_ComponentTypeSet
		{
		private static readonly Type[] _types = new Type[]
			{
			typeof(DORLERIA.Interfaces.IContactManager),
			typeof(DORLERIA.Interfaces.ICollectionHost),
			typeof(DORLERIA.Interfaces.IMountManager),
			typeof(DORLERIA.Interfaces.IPostingManager),
			typeof(DORLERIA.Interfaces.IDashboardManager),
			typeof(DORLERIA.Interfaces.IWorkspaceServices),
			typeof(DORLERIA.IWorkspace),
			typeof(DORLERIA.Notifications.INotificationStore),
			typeof(DORLERIA.Notifications.INotificationAcquirer),
			typeof(DORLERIA.Notifications.NotificationDispatcher),
			typeof(DORLERIA.Collections.Data.CollectionMountParameters),
			};

		public DORLERIA_COLLECTIONS_ComponentTypeSet() { }
		}
	}
