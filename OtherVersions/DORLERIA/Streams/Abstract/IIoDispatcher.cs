/*
 * Contracts for a dispatcher that starts and completes tasks, each holding a dispatched flag, an
 * IoContext and a completion error.
 */
using DORLERIA.Streams.IO;
using System;

namespace DORLERIA.Streams.Abstract
{
	public interface IIoDispatcher
	{
		void Start(IIoDispatcherTask write);
		void Complete(IIoDispatcherTask write);
	}

	public interface IIoDispatcherTask
	{
		bool WasDispatched { get; set; }

		bool IsIO { get; }

		IoContext CIO { get; set; }

		void Begin();

		void SetComplete(Exception error);
	}
}
