/*
 * Holds a private static array of five CUBE driver types: the repository, notification and locking
 * drivers, the extensions class and the repository finder.
 */
using DORLERIA.Drivers.CUBE;
using DORLERIA.Notifications;
using DORLERIA.Repositories;
using Common;
using System;

namespace DORLERIA.Configuration.Components
{
	/// <summary>
	/// The C#-source version of 'DORLERIA_DRATAVEL_ComponentTypeSet'
	/// </summary>
	class DORLERIA_DRATAVEL_ComponentTypeSet
	{
		private static readonly Type[] _types = {
		typeof(DORLERIA.Drivers.CUBE.CubeRepositoryDriver),
		typeof(DORLERIA.Drivers.CUBE.CubeNotificationDriver),
		typeof(DORLERIA.Drivers.CUBE.CubeLockingDriver),
		typeof(DORLERIA.Drivers.CUBE.CubeExtensions),
		typeof(DORLERIA.Drivers.CUBE.RepositoryFinder)};
	}
}
