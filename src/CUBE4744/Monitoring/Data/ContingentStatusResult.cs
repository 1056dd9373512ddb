/*
 * Row for one contingent's status: an actions menu, a linked name in a 300px column, the display
 * name and three flags for simulator, running and connected.
 */
using Common;

namespace CUBE4744.Monitoring.Data
{
	public class ContingentStatusResult
	{
		[ColumnDescriptor(Link = "ActionsMenu", Identity = true, Width = "20px", Title = "{CV.R.ActionsColumn.Label}")]
		public string Actions;
		
		[ColumnDescriptor(Link = "ContingentLink", Width = "300px")]
		public string ContingentName;

		public string DisplayName;
		[ColumnDescriptor(null, false)]
		public bool IsSimulator;
		[ColumnDescriptor(null, false)]
		public bool IsRunning;
		[ColumnDescriptor(null, false)]
		public bool IsConnected;
	}
}
