namespace Communication.Interfaces {

  /// <summary>
  /// Splits domain names into labels and encodes them for the wire.
  /// </summary>
  public interface IDnsNameParser {
    string[] Parse( string argument );

    byte[] EncodeName( string argument );
  }
}
