namespace DORLERIA.Streams {
  /// <summary>
  /// component that can provide streams for content hierarchy
  /// </summary>
  public interface IDirectedStreamOwner {
    /// <summary>
    /// A score for each repository, which callers can use to rank where content is stored.
    /// </summary>
    double GetRepositoryScore(object repository);
    }
  }
