namespace Communication.Interfaces {

  /// <summary>
  /// A name in the resolver cache with the answers held for it.
  /// </summary>
  public interface IDnsNameEntry {
  }
}
