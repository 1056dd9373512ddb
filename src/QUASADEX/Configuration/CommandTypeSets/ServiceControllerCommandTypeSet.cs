/*
 * Lists six service control types, namely the install, remove and control commands plus their
 * status and result types, as one lazy iterator with no nested sets.
 */
using System;
using System.Collections.Generic;

using Common;
using QUASADEX.Commands.Platform.Services;

namespace QUASADEX.Configuration.CommandTypeSets
{
	public class ServiceControllerCommandTypeSet: ITypeSet
	{
		public IEnumerable<Type> GetTypes()
		{
			yield return typeof(ServiceControlResult);
			yield return typeof(ServiceControlResultCollection);
			yield return typeof(ServiceStatusInformation);
			yield return typeof(ServiceInstallCommand);
			yield return typeof(ServiceRemoveCommand);
			yield return typeof(ServiceControlCommand);
		}
	}

}
