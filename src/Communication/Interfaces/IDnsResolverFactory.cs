namespace Communication.Interfaces {

  /// <summary>
  /// Creates resolvers: the one the platform configuration selects, a standalone one that asks
  /// the name servers itself, or one that fails over between the configured name servers.
  /// </summary>
  [Common.ObjectFactory]
  public interface IDnsResolverFactory {
    IDnsResolver CreateResolver();

    IDnsResolver CreateStandaloneResolver();

    IDnsResolver CreateRedundantResolver();
  }
}
