/*
 * Listing options: IncludeAll defaults to false and URI to null.
 */
namespace QUASADEX.Interfaces
{
  public class NamespaceContainerListingParameters
  {
    public bool   IncludeAll;
    public string URI;
  }
}
