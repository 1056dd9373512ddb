/*
 * Reports with one boolean flag whether a notification write was handled.
 */
namespace QUASADEX.Commands.Session
{
	public class SessionNotifyWriteResult
	{
		public bool Handled;
	}
}
