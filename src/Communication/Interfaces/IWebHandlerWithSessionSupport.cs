/*
 * Declares handlers that accept a session manager, and handlers that clone themselves.
 */
namespace Communication.Interfaces
{
	public interface IWebHandlerWithSessionSupport
	{
		void SetSessionManager(ISessionManager manager);
	}

	public interface IWebHandlerClone
	{
		object Clone();
	}
}
