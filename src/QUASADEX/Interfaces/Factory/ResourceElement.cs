/*
 * Holds a key, a kind and a URI, and can be created empty and filled in afterwards.
 */
namespace QUASADEX.Interfaces.Factory
{
  using Common.Html;

  public class ResourceElement
  {
    public string Key;
    public string Kind;
    public string URI;

    public ResourceElement()
    {
      // needed by mime
    }
  }
}
