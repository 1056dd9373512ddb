/*
 * Aggregates reports per subject address, merging issuers into a set so that each reporter counts
 * once per subject. Subjects are classed by how many distinct reporters they have. At or above
 * NumberOfReportRequiredToFail they count as failed; above zero but below that number they count
 * as suspect. Entries are created on first report and never removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRIVOTEC.Network;
using BRIVOTEC.Security.Data;

namespace BRIVOTEC.Consensus.Data
{
    // situational, non-thread safe
    public class ReportCollection
    {
        /// <summary>
        /// With the threshold at 1, a single reporter fails a subject, and no count lies strictly
        /// between 0 and 1, so Suspect is empty. At 3, subjects with 1 or 2 reporters would be
        /// suspect.
        /// </summary>
        public const int NumberOfReportRequiredToFail = 1;

        private readonly Dictionary<NetworkAddress, Entry> _reports;

        #region Public properties
        /// <summary>
        /// Failed and Suspect are lazy queries over the live dictionary; enumerating one while
        /// AddReport adds a new subject throws InvalidOperationException.
        /// </summary>
        public IEnumerable<NetworkAddress> Failed => ValidateFailed();
        /// <summary>
        /// Materialized with ToArray, and each Report is rebuilt from its entry's current
        /// reporters.
        /// </summary>
        public Report[] Summary => ValidateSummary().ToArray();
        public IEnumerable<NetworkAddress> Suspect => ValidateSuspect();
        #endregion

        #region Constructors
        public ReportCollection()
        {
            _reports = new Dictionary<NetworkAddress, Entry>();
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Creates the entry on first sight. A report with an empty issuer list therefore still
        /// registers its subject with zero reporters, listed in Summary but in neither Failed nor
        /// Suspect.
        /// </summary>
        private Entry GetEntry(NetworkAddress subject)
        {
            if (_reports.TryGetValue(subject, out var entry) == false)
            {
                entry = new Entry(subject);
                _reports.Add(subject, entry);
            }

            return entry;
        }

        private IEnumerable<Report> ValidateSummary()
            => _reports.Select(e => e.Value.Report);

        private IEnumerable<NetworkAddress> ValidateFailed()
            => _reports.Values.Where(e => NumberOfReportRequiredToFail <= e.Reporters.Count).Select(e => e.Subject);

        private IEnumerable<NetworkAddress> ValidateSuspect()
            => _reports.Values.Where(e => 0 < e.Reporters.Count && e.Reporters.Count < NumberOfReportRequiredToFail).Select(e => e.Subject);
        #endregion

        #region Public methods
        /// <summary>
        /// Returns true only when at least one issuer was new for that subject; repeating a report
        /// returns false.
        /// </summary>
        public bool AddReport(Report report)
            => GetEntry(report.Subject).Add(report);
        #endregion

        // mutable, non-thread-safe
        class Entry
        {
            #region Public properties
            public HashSet<NetworkAddress> Reporters { get; }
            public NetworkAddress Subject { get; }
            public Report Report => ValidateReport();
            #endregion

            #region Constructors
            public Entry(NetworkAddress subject)
            {
                Reporters = new HashSet<NetworkAddress>();
                Subject = subject;
            }
            #endregion

            #region Public methods
            public bool Add(Report report)
            {
                bool changed = false;

                foreach (var issuer in report.Issuers)
                {
                    // Uses |= so every issuer is added, even after an earlier one has already
                    // changed the set.
                    changed |= Reporters.Add(issuer);
                }

                return changed;
            }

            private Report ValidateReport()
                => new Report(Subject, Reporters);

            #endregion
        }
    }
}
