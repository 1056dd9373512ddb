using Common;
using System;

namespace BRIVOTEC.Network.Routing
{
	internal class RoutingAck
	{
		/// <summary>
		/// A timestamp signifying the last commited transaction.
		/// </summary>
		public DateTime TimestampCommited;

		/// <summary>
		/// Only the low nine digits of the ticks are printed, to keep log lines short.
		/// </summary>
		public override string ToString() => GetType().Name + "(" + (TimestampCommited.Ticks % 1000000000) + ")";
	}
}
