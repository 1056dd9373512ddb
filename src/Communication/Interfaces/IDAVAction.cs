/*
 * An action that handles one request through a synchronous Execute.
 */
namespace Communication.Interfaces
{
	public interface IDAVAction
	{
		void Execute();
	}
}
