/*
 * Holds the two logging source types, MILogCollector and MIPerformanceStatistics, in a static type
 * array.
 */
using System;

namespace MIF.Configuration
{
	class MIF_Logging_ComponentTypeSet
	{
		private readonly static Type[] _types = new Type[]
		{
			typeof(MIF.Logging.MILogCollector),
			typeof(MIF.Logging.MIPerformanceStatistics)
		};
	}
}
