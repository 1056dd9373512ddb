/*
 * Row for a contingent manifest: an identity actions-menu column plus the contingent's name and
 * display name.
 */
using Common;

namespace CUBE4744.Monitoring.Data
{
	public class ContingentManifestResult
	{
		[ColumnDescriptor(Link = "ActionsMenu", Identity = true, Width = "20px", Title = "{CV.R.ActionsColumn.Label}")]
		public string Actions;

		public string ContingentName;
		public string DisplayName;
	}
}
