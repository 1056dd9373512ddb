/*
 * Declares one marker class that is not related by inheritance to the other mail flags.
 */
namespace QUASADEX.Diagnostics
{
	public class MailWarningsTraceFlags
	{
		public MailWarningsTraceFlags()
		{
		}
	}
}
