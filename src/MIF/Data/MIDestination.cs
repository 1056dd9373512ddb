/*
 * Destination record with key, scheme, kind, status, error, location and management domain ID. Key
 * gets the segment-name template, and Status gets a filterable generic-status column 100px wide.
 */
using System;
using Common;
using MIF.Data.Attributes;

namespace MIF.Data
{
    /// <summary>
    /// Destination information
    /// </summary>
    public class MIDestination
    {
        [MICellTemplate("segment-name")]
        public String Key;

        public String Scheme;

        public String Kind;

		[ColumnDescriptor("generic-status", isFilterable: true, width: "100px")]
		public String Status;

		public Exception Error;

        public String Location;

        public String ManagementDomainID;
    }
}
