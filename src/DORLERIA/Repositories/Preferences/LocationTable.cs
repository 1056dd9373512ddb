/*
 * In-memory table of known repository locations with one row per Location string, each carrying
 * naming, ownership, storage link, search priority, features and trust data.
 */
using DORLERIA.Repositories.Data;
using System;
using System.Data;

namespace DORLERIA.Repositories.Preferences
{
  public class LocationTable : DataTable
  {
    public LocationTable()
      : base("Location")
    {
      var location = Columns.Add("Location", typeof(string));
      Columns.Add("DisplayName", typeof(string));
      Columns.Add("StorageKey", typeof(byte[]));
      Columns.Add("Owner", typeof(string));
      Columns.Add("LastServerTimestamp", typeof(DateTime));
      Columns.Add("SearchPriority", typeof(int)).DefaultValue = 0;
      Columns.Add("Features", typeof(RepositoryFeature)).DefaultValue = RepositoryFeature.None;
      Columns.Add("TrustExplicit", typeof(bool));
      // Making Location the primary key means a second row with the same location string is
      // rejected instead of stored twice.
      PrimaryKey = new[] { location };
    }
  }
}
