/*
 * Supplies the fixed list of console instruction types. AdapterConsole4850 reads the
 * AdapterCommandAttribute tokens on each listed type to build its command map, so an instruction
 * can be reached from the console only if its type appears in this array.
 */
namespace BRIVOTEC.Configuration
{
    using System.Collections.Generic;

    using BRIVOTEC.Utilities.Commands;

    using global::Common;

    /// <summary>
    /// Defines commands for CUNE console operation
    /// </summary>
    class BRIVOTEC_AdapterConsoleCommandTypeSet : ITypeSet
    {
        /// <summary>
        /// Returns the static array itself. The command map is built from it once per process, so
        /// changes must be in place before the first command runs.
        /// </summary>
        public IEnumerable<System.Type> GetTypes() => _types;

        /// <summary>
        /// preferred method of command definition for CUNE Help() methods etc.
        /// </summary>
        static private readonly System.Type[] _types =
        {
            typeof(ConfigurationInstruction),
            typeof(HelpInstruction),
            typeof(LookupServiceInstruction),
            typeof(StatusInstruction),
            typeof(StatisticsInstruction),
            typeof(ConnectInstruction),
            typeof(ConnectionListingInstruction),
            typeof(RouteListingInstruction),
            typeof(SocketProxyInstruction),
            typeof(ProcessListInstruction),
            typeof(TraceInstruction),
            typeof(BindInstruction),
            typeof(MifInstruction),
            typeof(ListInstruction),
            typeof(ServiceStatusInstruction),
            typeof(TestInstruction),
        };
    }
}
