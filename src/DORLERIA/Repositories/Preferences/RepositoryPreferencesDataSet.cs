/*
 * Bundles the location and storage tables into one data set named RepositorySettings, and exposes
 * each table through a typed property so callers need not look tables up by name.
 */
using System.Data;

namespace DORLERIA.Repositories.Preferences
{
  public class RepositoryPreferencesDataSet : DataSet
  {
    #region Properties
    public LocationTable Locations { get; }
    public StorageTable Storages { get; }
    #endregion
    #region Constructor
    public RepositoryPreferencesDataSet()
      : base("RepositorySettings")
    {
      Tables.Add(Locations = new LocationTable());
      Tables.Add(Storages = new StorageTable());
    }
    #endregion
  }
}
