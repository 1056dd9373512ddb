/*
 * Describes one source row, with column attributes controlling width and hiding some fields.
 */
using Common;
using MIF.Data.Attributes;

namespace BRIVOTEC.MIF.Data
{
    public class CubeMifSourceMI
    {
        /// <summary>
        /// The host name is the name a query's first path segment is matched against.
        /// </summary>
        [ColumnDescriptor("segment-name", column_format_string:"5cm")]
        public string HostName;
        [ColumnDescriptor(null, column_format_string: "3cm")]
        public string ServiceAddress;
        [MIColumnHidden]
        public string ManagementDomainID;
        public string OSVersion;
        [MIColumnHidden]
        public bool IsConnected;
    }
}
