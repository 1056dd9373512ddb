/*
 * Record for a connected process: source key, process id, program and process names, memory size
 * and start time. Attributes attach a cell template and column settings such as format name,
 * filtering, alignment and width.
 */
using System;
using Common;
using MIF.Data.Attributes;

namespace MIF.Data
{
    public class MIConnector
    {
        [MICellTemplate("segment-name")]
        public String SourceKey;

        public int ProcessID;

        public String ProgramName;

        public String ProcessName;

        [ColumnDescriptor("byte-count", isFilterable: true, align: "right", width: "100px")]
        public long MemorySize;

        [ColumnDescriptor("date-time", isFilterable: true, width: "120px")]
        public DateTime StartTime;
    }
}
