namespace Communication.Interfaces {

  /// <summary>
  /// Marks a resolver that answers from the shared cache of earlier answers.
  /// </summary>
  public interface IDnsResolverCache {
  }
}
