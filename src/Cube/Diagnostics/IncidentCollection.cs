/*
 * Keeps the latest incident report per code for each remote address, and a new report also removes
 * stored reports whose codes it compensates. Add and Read both lock the address table. Add files a
 * report under its Remote address through GetEntry, and IncidentNodeEntry applies the compensation
 * and replacement. Read copies every entry's reports into a new list while holding the lock.
 */
using Cube.Interface.Network;
using System;
using System.Collections.Generic;

namespace Cube.Diagnostics
{
    /// <summary>
    /// Collection of Helios load balancer reports.
    /// </summary>
    public class IncidentCollection
    {
        /// <summary>
        /// A table of incidents per route. The null address indicates all routes.
        /// </summary>
        private readonly Dictionary<Address, IncidentNodeEntry> _table;

        public IncidentCollection()
        {
            _table = new Dictionary<Address, IncidentNodeEntry>();
        }

        public void Add(IncidentReport report)
        {
            lock (_table)
            {
                // The object cast compares the reference itself, bypassing any equality operator
                // Address may define. Reports with no remote are discarded, so the Broadcast
                // fallback in GetEntry is not reached from Add.
                if ((object)report.Remote != null)
                {
                    GetEntry(report.Remote).Add(report);
                }
            }
        }

        public IEnumerable<IncidentReport> Read()
        {
            List<IncidentReport> reports = new List<IncidentReport>();

            lock (_table)
            {
                foreach (var entry in _table)
                {
                    reports.AddRange(entry.Value.Read());
                }
            }

            return reports;
        }

        #region Implementation

        /// <summary>
        /// Creates the entry on first use. Callers must hold the table lock because Dictionary is
        /// not thread-safe.
        /// </summary>
        private IncidentNodeEntry GetEntry(Address address)
        {
            address = address ?? Address.Broadcast;

            if (!_table.TryGetValue(address, out IncidentNodeEntry entry))
            {
                entry = new IncidentNodeEntry();
                _table.Add(address, entry);
            }

            return entry;
        }

        #endregion
    }

    internal class IncidentNodeEntry
    {
        /// <summary>
        /// List of incident codes and their reports, one per code at most.
        /// </summary>
        private readonly Dictionary<IncidentCode, IncidentReport> _reports;

        public IncidentNodeEntry()
        {
            _reports = new Dictionary<IncidentCode, IncidentReport>();
        }

        /// <summary>
        /// Example: with Disconnected stored, adding Available removes it and stores Available. A
        /// second Available then overwrites the first, which keeps one report per code.
        /// </summary>
        public void Add(IncidentReport report)
        {
            foreach (var incident in report.Code.GetCompensatedIncidents())
            {
                _reports.Remove(incident);
            }

            _reports[report.Code] = report;
        }

        public IEnumerable<IncidentReport> Read()
        {
            return _reports.Values;
        }
    }

    public class IncidentReport
    {
        public readonly IncidentCode Code;
        public readonly Address Remote;
        public readonly long Generation;
        public readonly object EndPoint;
        public readonly DateTime TimeStamp;

        /// <summary>
        /// TimeStamp is taken at construction in UTC. Remote defaults to null, and Add ignores such
        /// reports.
        /// </summary>
        public IncidentReport(IncidentCode incidentcode, Address remote = null, long generation = 0, object endpoint = null)
        {
            Code = incidentcode;
            Generation = generation;
            TimeStamp = DateTime.UtcNow;
            EndPoint = endpoint;
            Remote = remote;
        }
    }
}
