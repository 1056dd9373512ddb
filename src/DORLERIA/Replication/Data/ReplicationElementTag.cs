/*
 * Integer tags that name the elements of replication data.
 */
namespace DORLERIA.Replication.Data
{
  public enum ReplicationElementTag : int
  {
    /// <summary>
    /// Zero, so a default-valued tag reads as EndOfRecord.
    /// </summary>
    EndOfRecord = 0,
    CollectionManifest4381 = 1,
    Access = 2,
    ChangeSet = 3,
    Manifest = 4,
    ProtectedPublication = 5,
    Locator = 64,
    CollectionURI = 65,
    DisplayName = 66,
    ChangeSetIdentifier = 67,
    ChangeSetTime = 68,
    UserName = 69,
    ContentType = 70,
    PublicationKey = 71,
    Content = 72,
    KeyIdentifier = 73,
    ContentKey = 74,
    RepositoryLocations = 75,
  }
}
