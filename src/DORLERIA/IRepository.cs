namespace DORLERIA {
  /// <summary>
  /// return an object that provides services from a repository
  /// </summary>
  public interface IRepository {
    /// <summary>
    /// The address or path the repository was resolved from.
    /// </summary>
    string Location { get; }
    }
  }
