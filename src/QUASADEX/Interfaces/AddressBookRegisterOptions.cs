#region  ..using..


#endregion

namespace QUASADEX.Interfaces
{
  /// <summary>
  /// Options applied when an entity is registered in the address book.
  /// </summary>
  public class AddressBookRegisterOptions
  {
    /// <summary>
    /// True if the entity is being registered for a lookup/search operation, but
    /// not to be retained, for example to log a connection failure - the entity
    /// remembers the authority we could not connect to.
    /// </summary>
    public bool ForLookup;
  }
}
