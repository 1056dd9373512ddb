/*
 * Holds, per instance, a read-only array of component types: the contingent manager and the viewer
 * interface's web handler, serialization and type set.
 */
using System;

using CUBE4744.Monitoring;
using CUBE4744.Monitoring.Serialization;
using CUBE4744.Configuration;

using CUBE4744.Monitoring.Data;
using QUASADEX.Commands.Errors;

namespace CUBE4744.Configuration.Components
{
	public class CUBE4744_ComponentTypeSet
	{
		readonly Type[] _types =
		{
			typeof(CUBE4744ContingentManager),

			// viewer interface
			typeof(ContingentViewerWebHandler),
			typeof(ContingentViewerSerialization),
			typeof(ContingentViewerInterfaceTypeSet)
		};
	}
}
