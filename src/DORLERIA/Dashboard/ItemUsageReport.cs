/*
 * A usage event code and the report sent to IDashboardManager.ReportItemUsage.
 */
namespace DORLERIA.Dashboard
{
	public enum ItemUsageEvent
	{
		Unspecified = 0,
		Read = 1,
		Receive = 2,
	}


	public class ItemUsageReport
	{
		public string URI;
		public string ContainerURI;
		public ItemUsageEvent Event;

		public ItemUsageReport() { }

	}
}
