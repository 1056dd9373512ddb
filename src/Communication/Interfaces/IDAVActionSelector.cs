/*
 * Registers action types by method name and creates the action for a context.
 */
using Communication.Server.DAV;

namespace Communication.Interfaces
{
	public interface IDAVActionSelector
	{
		void RegisterAction<T>(string method);
		IDAVAction SelectAction(DAVContext davc);
	}
}
