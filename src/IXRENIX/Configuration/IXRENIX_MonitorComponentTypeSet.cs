/*
 * Holds a private static table of the named pipe proxy, session and client types under one
 * internal class.
 */
using System;
using Common;
using IXRENIX.Monitor;
using IXRENIX.Abstract;
using MIF.Monitor;

namespace IXRENIX.Configuration
{
	internal class IXRENIX_MonitorComponentTypeSet
	{
		public IXRENIX_MonitorComponentTypeSet()
		{
		}

		private static readonly Type[] _types = new Type[]
		{
			typeof(MINamedPipeProxy),
			typeof(MINamedPipeEnumerator),
			typeof(MISession),

			// Proxy
			typeof(IMIClient),
			typeof(MIClient),
		};
	}
}
