/*
 * Data set named MountManager that holds one Mount table, which records mounted collections with
 * one row per collection URI along with their paths, user, mode and publication details.
 */
using System;
using System.Data;

namespace DORLERIA.Collections.Data
{
    public class MountManagerDataSet : DataSet
    {
        public MountTable Mount { get; }

        public MountManagerDataSet() : base("MountManager")
        {
            this.Tables.Add(this.Mount = new MountTable());
        }


        public class MountTable : DataTable
        {
            public MountTable() : base("Mount")
            {
                // CollectionURI becomes the primary key, so adding a second row with the same URI
                // throws a ConstraintException.
                var key0 = this.Columns.Add("CollectionURI", typeof(String));
                this.Columns.Add("MountPath", typeof(String));
                this.Columns.Add("Repositories", typeof(String));
                this.Columns.Add("UserName", typeof(String));
                // This column stores the MountMode enum value itself rather than its name.
                this.Columns.Add("MountMode", typeof(MountMode));
                this.Columns.Add("DisplayName", typeof(String));
                this.Columns.Add("Description", typeof(String));
                this.Columns.Add("ManifestKind", typeof(String));
                this.Columns.Add("Author", typeof(String));
                this.Columns.Add("PublicationDate", typeof(DateTime));
                this.Columns.Add("MachineName", typeof(String));
                this.Columns.Add("FirstMounted", typeof(DateTime));

                this.PrimaryKey = new[] { key0 };
            }
        }
    }
}
