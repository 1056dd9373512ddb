/*
 * Keeps a private static read-only array of ten component types, covering shell, manifest,
 * repository, dashboard, posting, notification, workspace and drive-mapping code.
 */
using System;

using DORLERIA.Shell;

using DORLERIA.Repositories;
using DORLERIA.Dashboard;
using DORLERIA.Notifications;

namespace DORLERIA.Configuration.Components
{
	class DORLERIA_APPLICATION_ComponentTypeSet
	{
		static readonly Type[] _types = new Type[] { 
			typeof(DORLERIAShellProgram),
			typeof(DORLERIAManifestBuilder),
			typeof(RepositoryAdCollector),
			typeof(DORLERIADashboardManager),
			typeof(DORLERIAPostingManager),
			typeof(RepositoryFiltering),
			typeof(DORLERIANotificationStore),
			typeof(DORLERIANotificationAcquirer),
			typeof(DORLERIAWorkspaceManager),
			typeof(DORLERIADriveMapper)
		};
	}
}
