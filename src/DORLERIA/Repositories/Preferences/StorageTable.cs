/*
 * In-memory table of storage entries, one row per StorageKey byte array, with quota, write
 * permission and owner.
 */
using System.Data;

namespace DORLERIA.Repositories.Preferences
{
  public class StorageTable : DataTable
  {
    public StorageTable()
      : base("Storage")
    {
      var key = Columns.Add("StorageKey", typeof(byte[]));
      Columns.Add("ActiveQuota", typeof(long));
      Columns.Add("CanWrite", typeof(bool));
      Columns.Add("Owner", typeof(string));
      PrimaryKey = new[] { key };
    }
  }
}
