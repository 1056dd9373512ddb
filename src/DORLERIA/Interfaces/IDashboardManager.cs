/*
 * Asynchronous dashboard contract for reporting item usage and reading item statuses.
 */
using DORLERIA.Dashboard;
using System.Threading.Tasks;


namespace DORLERIA.Interfaces
{
	public interface IDashboardManager
	{

		Task ReportItemUsage(ItemUsageReport report);
		Task<DashboardItemStatus[]> Read(DashboardReadParameters parameters = null);

	}
}
