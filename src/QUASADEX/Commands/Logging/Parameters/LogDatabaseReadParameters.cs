/*
 * Holds range, count, direction and filter parameters for reading log records from a database.
 */
using System;

namespace QUASADEX.Commands.Logging.Parameters
{
    public class LogDatabaseReadParameters
    {
        public Int64 First;
        public Int64 Last;

        public Int32 Maximum;
        public Int32 Direction;

        public object Filter;
    }
}
