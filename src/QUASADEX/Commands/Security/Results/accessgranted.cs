/*
 * Defines the result shapes for access grants and for service permission checks. It also defines
 * granted and denied access reports, which share caller, instance and method fields and differ
 * only by type.
 */
using QUASADEX.Attributes;
using System.Collections.Generic;

namespace QUASADEX.Commands.Security.Results
{
	[HtmlConverter("GrantResultToHtmlConverter")]
	public class GrantResultCollection
	{
		public List<GrantResult> Results = new List<GrantResult>();
	}

	public class GrantResult
	{
		public object Affected;
		public object Domain;
		public object Intent;
		public ObjectState State;	
		public object Subject;
	}

	public class ServicePermissionResult
	{
		public bool IsGranted;
		public object Permission;
	}
}

namespace QUASADEX.Commands.Security.Report
{
	public class AccessReport
	{
		public object Caller;
		public object Instance;
		public object Method;
	}

	public class AccessGrantedReport : AccessReport
	{
	}

	public class AccessDeniedReport : AccessReport
	{
	}
}
