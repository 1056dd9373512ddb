/*
 * Flat record of one connector's endpoints, direction, state and error, with format hints on some
 * columns.
 */
using System;
using Common;

namespace BRIVOTEC.MIF.Data.Network
{
    public class ConnectionMI
    {
        public string LocalAddress;
        public string LocalEP;
        public string RemoteAddress;
        public string RemoteEP;
        public bool Inbound;
        public bool Connected;

        /// <summary>
        /// Filled from the connector error's summary string, and null when there is no error.
        /// </summary>
        [ColumnDescriptor("error-message")]
        public string Error;

        [ColumnDescriptor("date-time", true)]
        public DateTime LastConnected;

        [ColumnDescriptor("date-time")]
        public DateTime LastClosed;

        [ColumnDescriptor("byte-count")]
        public long BytesReceived;
        [ColumnDescriptor("byte-count")]
        public long BytesSent;
    }
}
