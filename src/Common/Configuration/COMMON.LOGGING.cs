/*
 * Holds a private static array of four types, two from the Logging namespace and two from
 * Statistics, which this class keeps together as one set.
 */
using System;

namespace Common.Configuration
{
    internal class COMMON_LOGGING_ComponentTypeSet
    {
        static readonly Type[] _types = new Type[]
            {
                typeof(Logging.HttpLogMessageForwarder)
                , typeof(Logging.LogMessageBinarySerializer)
                , typeof(Statistics.PerformanceMonitor)
                , typeof(Statistics.PerformanceEvent)
            };
    }
}
