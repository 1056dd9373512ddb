/*
 * Request naming an action and the contingent it applies to.
 */
using System;

using Common;

namespace CUBE4744.Monitoring.Data
{
	public class ViewerRequest
	{
		public string Action;
		public string ContingentName;
	}
}
