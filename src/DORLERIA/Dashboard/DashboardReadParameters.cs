using System;

namespace DORLERIA.Dashboard
{
	/// <summary>
	/// Read takes null parameters by default, so callers need not set this.
	/// </summary>
	public class DashboardReadParameters
	{
		// add new properties named with a capital letter


		public DateTime StartTime;
		public DateTime EndTime;
		//add new properties below this line
		
		public DashboardReadParameters() {}

	}
}
