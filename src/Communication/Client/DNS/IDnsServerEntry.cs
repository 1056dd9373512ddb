using System;
using System.Net;

namespace Communication.Client.DNS {

  /// <summary>
  /// A configured name server; reported errors count against its availability.
  /// </summary>
  public interface IDnsServerEntry {
    IPEndPoint EndPoint { get; }

    bool Report( Exception error );
  }
}
