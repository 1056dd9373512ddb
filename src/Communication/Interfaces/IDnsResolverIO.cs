namespace Communication.Interfaces {

  /// <summary>
  /// Marks a resolver that exchanges DNS messages with name servers itself.
  /// </summary>
  public interface IDnsResolverIO {
  }
}
