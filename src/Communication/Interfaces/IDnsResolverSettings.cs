using System.Net;

namespace Communication.Interfaces {

  /// <summary>
  /// A resolver that asks a given name server.
  /// </summary>
  public interface IDnsResolverSettings {
    IPAddress ServerAddress { get; set; }

    int ServerPort { get; set; }
  }
}
