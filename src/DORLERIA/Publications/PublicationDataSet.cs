/*
 * Defines the three tables behind the publication manager. Publications is keyed by ID, References
 * by (LeftID, Relation, RightID), and History by (PubID, EventKind, EventTime). Enum values are
 * stored as strings and parsed back when records are read. A relation ties History rows to their
 * publication; References has no such relation.
 */
using System;
using System.Data;
using Common;
using DORLERIA.Collections;
using DORLERIA.Publications.Data;

namespace DORLERIA.Publications
{
    public class PublicationDataSet : DataSet
    {

        public DataTable Publications { get; }
        public DataTable References { get; }
        public DataTable History { get; }

        public PublicationDataSet() : 
            base("PublicationDataSet")
        {
            Publications = new DataTable("Publications");
            Publications.Columns.Add("ID", typeof(string));
            Publications.Columns.Add("ManifestKind", typeof(string));
            Publications.Columns.Add("DisplayName", typeof(string));
            Publications.Columns.Add("Description", typeof(string));
            Publications.Columns.Add("Author", typeof(string));
            Publications.Columns.Add("CreationTime", typeof(DateTime));
            Publications.Columns.Add("ModifiedTime", typeof(DateTime));

            // The ID key lets Rows.Find(pubID) work and rejects a second row with the same ID.
            Publications.PrimaryKey = new DataColumn[] { Publications.Columns["ID"] };

            References = new DataTable("References");
            References.Columns.Add("LeftID", typeof(string));
            References.Columns.Add("Relation", typeof(string));
            References.Columns.Add("RightID", typeof(string));

            // The whole row is the key, so two publications may be linked under several relations,
            // but under each relation only once.
            References.PrimaryKey = new DataColumn[] { References.Columns["LeftID"],
                                                       References.Columns["Relation"],
                                                       References.Columns["RightID"] };

            History = new DataTable("History");
            History.Columns.Add("PubID", typeof(string));
            History.Columns.Add("EventKind", typeof(string));
            History.Columns.Add("EventTime", typeof(DateTime));
            History.Columns.Add("Actor", typeof(string));
            // Content and Reference are not written by the publication manager's report path.
            History.Columns.Add("Content", typeof(string));
            History.Columns.Add("Reference", typeof(string));

            // The event time is part of the key, so repeated events of one kind are all kept as
            // long as their times differ.
            History.PrimaryKey = new DataColumn[] { History.Columns["PubID"],
                                                    History.Columns["EventKind"],
                                                    History.Columns["EventTime"] };

            Tables.Add(Publications);
            Tables.Add(References);
            Tables.Add(History);

            // This overload of Relations.Add also creates a foreign-key constraint, so a history
            // row needs an existing publication ID. That is why ProcessReport registers the
            // publication before adding history.
            Relations.Add("Publication_History",
                          Publications.Columns["ID"],
                          History.Columns["PubID"]);

        }

    }
}
