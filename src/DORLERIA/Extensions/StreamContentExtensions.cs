namespace DORLERIA.Extensions
{
  public static class StreamContentExtensions
  {
    /// <summary>
    /// Binds the content to the repository that holds it and returns the content.
    /// </summary>
    public static IStreamContent WithRepository(this IStreamContent content, object repository)
    {
      content.SetSelectedRepository(repository);
      return content;
    }
  }
}
