/*
 * Reports whether accounting is available and lists the accounts. Accounts starts null.
 */
using System.Collections.Generic;

namespace QUASADEX.Commands.Console
{
	public class ConsoleAccountingStatus
	{
		public bool AccountingAvailable;

		public System.Collections.Generic.List<QUASADEX.Commands.Console.ConsoleAccountInfo> Accounts;
	}
}
