/*
 * Callbacks a session uses to have its manager arm its idle timer or handle its expiry.
 */
using Communication.Interfaces;

namespace Communication.Server.HTTP.Abstract
{
	public interface IWebSessionManagerToSession
	{
		void ScheduleExpiration(
			IWebBrowserSession session);

		void ReportExpired(
			IWebBrowserSession session);
	}
}
