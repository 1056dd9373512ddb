namespace Communication.Interfaces.DNS.Query {

  /// <summary>
  /// Kind of query in a message's flags (RFC 1035, RFC 1996, RFC 2136).
  /// </summary>
  public enum OperationCode {
    Query = 0,
    InverseQuery = 1,
    Status = 2,
    Notify = 4,
    Update = 5,
  }
}
