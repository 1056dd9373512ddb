/*
 * Flat, serializable record of one logical destination and its best route, if any.
 */
using System;
using Common;

namespace BRIVOTEC.MIF.Data.Network
{
    [System.Serializable]
    public class NetworkRouteMI
    {
        public string Address;

        /// <summary>
        /// Set to -1 by the adapter accessor when the destination has no best route.
        /// </summary>
        public int Metric;

        public string Via;

        public bool IsExpired;

        public bool IsLocal;

        public string Service;

        [ColumnDescriptor("date-time")]
        public DateTime LastModified;

        [ColumnDescriptor("date-time")]
        public DateTime Expires;

        public string NetworkName;

        public string ViaName;
    }
}
