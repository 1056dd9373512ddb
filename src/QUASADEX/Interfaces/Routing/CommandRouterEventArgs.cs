/*
 * Event data wrapping a command message fixed at construction; handlers may set Error and Handled.
 */
using System;

namespace QUASADEX.Interfaces.Routing
{
	using Commands;

	public class CommandRouterEventArgs
		: EventArgs
	{
		public Exception Error;
		public bool Handled;

		public CommandMessage Result{ get; private set; }

		public CommandRouterEventArgs( CommandMessage m )
		{
			Result = m;
		}
	}
}
