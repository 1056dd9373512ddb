/*
 * Lists the monitoring data types the contingent viewer interface exchanges. They are held in one
 * static array shared by all instances and handed out by GetTypes.
 */
using System;
using System.Collections.Generic;

using CUBE4744.Configuration;

using CUBE4744.Monitoring.Data;
using QUASADEX.Commands.Errors;

namespace CUBE4744.Configuration
{
	internal class ContingentViewerInterfaceTypeSet:Common.ITypeSet
	{
		readonly static Type[]	_types =
		{
			typeof(ViewerRequest),
			typeof(ContingentStatusResult),
			typeof(ContingentStatusCollection),
			typeof(ContingentNodeResult),
			typeof(ContingentNodeCollection),
			typeof(ExceptionErrorInfo),
			typeof(ContingentConnectionResult),
			typeof(ContingentConnectionCollection),

		};
		public IEnumerable<Type> GetTypes() => _types;
	}
}
