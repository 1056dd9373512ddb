namespace Communication.Interfaces.DNS.Query {

  /// <summary>
  /// Outcome of a query in a response's flags (RFC 1035, section 4.1.1).
  /// </summary>
  public enum ResponseCode {
    NoError = 0,
    FormatError = 1,
    ServerFailure = 2,
    NameError = 3,
    NotImplemented = 4,
    Refused = 5,
  }
}
