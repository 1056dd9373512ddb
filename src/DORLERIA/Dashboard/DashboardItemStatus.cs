using System;

namespace DORLERIA.Dashboard
{
	/// <summary>
	/// Keep new public fields after ID; the file's own comments say new properties go below the
	/// marker.
	/// </summary>
	public class DashboardItemStatus
	{
		// add new properties named with a capital letter

		public int ID;
		public DateTime FirstSeen;
		public DateTime LastAccess;
		public String WorkspaceURI;
		public double Relevance;
		//add new properties below this line
		public DashboardItemStatus() { }

	}
}
