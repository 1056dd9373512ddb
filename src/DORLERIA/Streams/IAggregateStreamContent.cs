namespace DORLERIA.Streams {
  /// <summary>
  /// Stream content stored inside an aggregate container rather than as a stream of its own.
  /// </summary>
  public interface IAggregateStreamContent: IStreamContent {
  }
}
