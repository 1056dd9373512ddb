/*
 * Keeps an in-memory record of publications, their references to other publications and their
 * event history in a PublicationDataSet owned by the DataSetMapper base. Report, Search and Save
 * do not touch the tables directly. They queue events whose handlers, registered in the
 * constructor, run ProcessReport or ProcessSearch, and callers await the event's task. A report
 * inserts or updates the publication row, adds any new reference rows and one history row per
 * publication, kind and time. It commits and flags the data set only when something changed. A
 * search filters publications by identifier and converts each row, with its references and
 * time-ordered history, into status records.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Common;
using Common.Stateful;
using DORLERIA.Interfaces;
using DORLERIA.Manifest;
using DORLERIA.Publications.Data;
using DORLERIA.Serialization;

namespace DORLERIA.Publications
{
    public class DORLERIAPublicationManager : DataSetMapper<PublicationDataSet>, IPublicationManager
    {
        public override IFileAccessor Accessor { get; }

        public DORLERIAPublicationManager(IFileAccessor accessor)
        {
            // A null accessor is rejected at construction.
            Accessor = accessor ?? throw new ArgumentNullException(nameof(accessor));

            // Both handlers go through ProcessUserRequest; SaveEvent is not registered here.
            AddHandler<ReportEvent>(e => ProcessUserRequest(e, ProcessReport));
            AddHandler<SearchEvent>(e => ProcessUserRequest(e, ProcessSearch));
        }

        /// <summary>
        /// Always false, so every Trace call in this class passes false.
        /// </summary>
        protected bool Verbose => false;

        protected override PublicationDataSet CreateDataSet()
        {
            return new PublicationDataSet();
        }

        public Task Report(string pubid, PublicationEventKind kind, PublicationReportParameters p = null)
        {
            // Blank identifiers are rejected before queuing, since the publication ID is part of
            // the key in all three tables.
            if (String.IsNullOrWhiteSpace(pubid)) throw new ArgumentNullException(nameof(pubid));

            return QueueEvent(new ReportEvent(pubid, kind, p)).Task;
        }

        public Task<PublicationStatusResult> Search(PublicationSearchParameters q)
        {
            return QueueEvent(new SearchEvent(q)).Task;
        }

        public Task Save()
        {
            return QueueEvent(new SaveEvent()).Task;
        }

        #region /* ---------  Event Handlers --------- */

        private bool ProcessReport(ReportEvent e)
        {
            DateTime ts = default;
            bool rc = false;

            // A null parameter object is replaced by defaults, so RegisterPublication and the
            // loops below need no null checks.
            PublicationReportParameters p = e.P ?? new PublicationReportParameters();
            IEnumerable<PublicationReference> refs = p.References ?? Enumerable.Empty<PublicationReference>();
            string manifestKind = p.ManifestKind.ToString();

            // A missing or default timestamp falls back to the current UTC time; with no
            // parameters at all, ts becomes DateTime.UtcNow.
            ts = e.P?.Timestamp ?? default;
            ts = default == ts ? DateTime.UtcNow : ts;
            Trace(Verbose, $"M5104-13: ({e.PubID}, {e.Kind}, {refs.Count()})");

            // rc tracks whether any row was added or changed. It starts from RegisterPublication's
            // result and is only ever raised to true afterwards.
            rc = RegisterPublication(e.PubID, p, ts);

            foreach (PublicationReference r in refs ?? Enumerable.Empty<PublicationReference>())
            {
                // Find uses the three-column key (LeftID, Relation, RightID). An already stored
                // reference is skipped, and duplicates within refs add only one row.
                DataRow refrow = DS.References.Rows.Find(new object[] { e.PubID, r.Relation,
                                                                       r.PublicationIdentifier });

                if (refrow == null)
                {
                    refrow = DS.References.NewRow();
                    refrow[DS.References.Columns["LeftID"]] = e.PubID;
                    refrow[DS.References.Columns["Relation"]] = r.Relation;
                    refrow[DS.References.Columns["RightID"]] = r.PublicationIdentifier;
                    DS.References.Rows.Add(refrow);

                    rc = true;

                    Trace(Verbose, $"M5105-08: ({e.PubID}, {r.Relation}, {r.PublicationIdentifier})");
                }
            }

            // The history key is (PubID, EventKind, EventTime), so the same kind reported twice
            // with the same explicit timestamp adds only one row.
            DataRow historyrow = DS.History.Rows.Find(new object[] { e.PubID, e.Kind.ToString(), ts });

            if (historyrow == null)
            {
                historyrow = DS.History.NewRow();
                historyrow["PubID"] = e.PubID;
                historyrow["EventKind"] = e.Kind.ToString();
                historyrow["EventTime"] = ts;
                historyrow["Actor"] = e.P?.Actor;
                DS.History.Rows.Add(historyrow);

                rc = true;
            }

            // Changes are committed and the data set flagged only when a row was added or a field
            // was written.
            if (rc)
            {
                DS.AcceptChanges();
                SetDataSetModified();
            }

            // The handler reports success whether or not anything changed.
            return true;
        }

        private bool ProcessSearch(SearchEvent e)
        {
            List<string> whereClauses = new List<string>();
            PublicationSearchParameters q = e.Parameters;

            // Null parameters mean no filter, so every publication is returned.
            q = q ?? new PublicationSearchParameters();

            PublicationStatusResult result = new PublicationStatusResult();

            if (q.PublicationIdentifier != null)
            {
                whereClauses.Add($"ID = {q.PublicationIdentifier.Quote()}");
            }

            try
            {
                // With no clauses the row filter is null and the view holds all current rows;
                // clauses would be joined with AND.
                DataView view = new DataView(DS.Publications,
                                             whereClauses.Any() ? whereClauses.ToSeparatorList(" AND ") : null,
                                             null,
                                             DataViewRowState.CurrentRows);

                result.Records = new List<PublicationStatusRecord>(view.Cast<DataRowView>().Select(r => ConvertPublication(r.Row)));

                return true;
            }
            finally
            {
                // The result is assigned in finally, so the event carries a result even if
                // conversion throws; Records then stays unset.
                e.Result = result;
            }
        }
        #endregion

        private PublicationStatusRecord ConvertPublication(DataRow row)
        {
            string id = row["ID"] as string;

            var record = new PublicationStatusRecord();

            record.PublicationIdentifier = id;
            record.Author = row["Author"] as string;
            record.DisplayName = row["DisplayName"] as string;
            record.Description = row["Description"] as string;
            // Both times are cast directly, relying on RegisterPublication setting them whenever
            // it inserts a row.
            record.CreationTime = (DateTime)row["CreationTime"];
            record.ModifiedTime = (DateTime)row["ModifiedTime"];

            // The parse is case-insensitive; if it fails, ManifestKind holds the enum default.
            Enum.TryParse(row["ManifestKind"] as string,
                          true,
                          out record.ManifestKind);

            DataView refview = new DataView(DS.References, "LeftID = " + id.Quote(), null, DataViewRowState.CurrentRows);

            record.References = refview.Cast<DataRowView>().
                                Select(r => ConvertReference(r.Row)).
                                ToList();

            // History entries are sorted by EventTime, ascending.
            DataView histview = new DataView(DS.History, "PubID = " + id.Quote(), "EventTime", DataViewRowState.CurrentRows);

            record.History = histview.Cast<DataRowView>().
                             Select(r => ConvertHistory(r.Row)).
                             ToList();

            return record;
        }

        private PublicationHistoryRecord ConvertHistory(DataRow row)
        {
            var rc = new PublicationHistoryRecord();

            rc.EventTime = (DateTime)row["EventTime"];
            // This parse is case-sensitive, unlike ManifestKind. An unknown kind yields the
            // default value, which EventKindText then shows.
            Enum.TryParse(row["EventKind"] as string, out rc.EventKind);
            rc.EventKindText = rc.EventKind.ToString();
            rc.Actor = row["Actor"] as string;

            return rc;
        }

        private PublicationReference ConvertReference(DataRow row)
        {
            var rc = new PublicationReference();

            rc.PublicationIdentifier = row["RightID"] as string;
            rc.Relation = row["Relation"] as string;

            return rc;
        }

        private bool RegisterPublication(string pubID, PublicationReportParameters p, DateTime ts)
        {
            // ProcessReport passes the already defaulted parameters here.
            p = p ?? throw new ArgumentNullException();
            bool rc = false;

            DataRow prow = DS.Publications.Rows.Find(pubID);

            if (prow == null)
            {
                prow = DS.Publications.NewRow();
                prow["ID"] = pubID;
                prow["CreationTime"] = ts;
                prow["ModifiedTime"] = ts;
                prow["ManifestKind"] = p.ManifestKind.ToString();
                prow["DisplayName"] = p.DisplayName;
                prow["Description"] = p.Description;
                prow["Author"] = p.Author;

                DS.Publications.Rows.Add(prow);

                rc = true;
            }
            else
            {
                // ModifiedTime is written on every update, and each WriteField result is ORed into
                // rc.
                rc |= WriteField(prow, "ModifiedTime", ts);

                // A default ManifestKind or a null string means "leave unchanged". A report can
                // therefore update some fields, but it can never clear one back to empty.
                if (default(ManifestKind) != p.ManifestKind)
                {
                    rc |= WriteField(prow, "ManifestKind", p.ManifestKind.ToString());
                }

                if (p.DisplayName != null)
                {
                    rc |= WriteField(prow, "DisplayName", p.DisplayName);
                }

                if (p.Description != null)
                {
                    rc |= WriteField(prow, "Description", p.Description);
                }

                if (p.Author != null)
                {
                    rc |= WriteField(prow, "Author", p.Author);
                }
            }

            return rc;
        }
        #region  /* ---------  Internal Data Types  --------- */

        /// <summary>
        /// Carries one report through the event queue; the Task returned by Report comes from this
        /// event.
        /// </summary>
        private class ReportEvent : StatefulObject.WaitableEventTaskBase<int>
        {

            public PublicationReportParameters P { get; }
            public PublicationEventKind Kind { get; }
            public string PubID { get; }

            public ReportEvent(string pubid, PublicationEventKind kind, PublicationReportParameters p)
            {
                Kind = kind;
                PubID = pubid;
                P = p;
            }
        }

        /// <summary>
        /// The search parameters go to the base and are read back as Parameters. ProcessSearch sets
        /// Result, which is the value Search's task returns.
        /// </summary>
        private class SearchEvent : StatefulObject.WaitableEventTaskBase<PublicationSearchParameters, PublicationStatusResult>
        {
            public SearchEvent(PublicationSearchParameters parameters) : base(parameters)
            {
            }
        }

        #endregion
    }
}
