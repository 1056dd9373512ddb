/*
 * Enumerates the logging and performance-monitoring types of the command layer as an ITypeSet. It
 * covers the setup request and response, the log handler factory and service specifiers and the
 * log commands, then the performance commands and their value, status and report types. GetTypes
 * is an iterator, so every enumeration replays the same sixteen typeof results in this fixed
 * order.
 */
using System;
using System.Collections.Generic;

using Common;

using QUASADEX.Commands;
using QUASADEX.Commands.Identifiers;
using QUASADEX.Commands.Logging;
using QUASADEX.Commands.Logging.Performance;

namespace QUASADEX.Configuration.CommandTypeSets
{
    public class LoggingCommandTypeSet : ITypeSet {
        public IEnumerable<Type> GetTypes() {
            yield return typeof(LogSetupRequest);
            yield return typeof(LogSetupResponse);
            yield return typeof(SimpleLogHandlerFactory);
            yield return typeof(LogForwardingServiceSpecifier);
            yield return typeof(SimpleLogServiceSpecifier);
            yield return typeof(TargetLogForwardingServiceSpecifier);
            yield return typeof(LogForwardCommand);
            yield return typeof(LogOpenCommand);
            yield return typeof(LogStatusCommand);

            // Performance commands follow the log commands, and their supporting kind, item,
            // collection and report types are yielded after them.
            yield return typeof(PerformanceReportCommand);
            yield return typeof(PerformanceStatusCommand);
            yield return typeof(PerformanceMonitorCommand);

            yield return typeof(PerformanceValueKind);
            yield return typeof(PerformanceStatusItem);
            yield return typeof(PerformanceStatusCollection);
            yield return typeof(PerformanceReportItem);
        }
    }
}
