/*
 * Pairs an unconverted dynamic result with its constructive content specifier.
 */
namespace QUASADEX.Interfaces
{
  using Commands;

  public class WorkspaceElementResult
  {
    public dynamic       Result; // unconverted
    public ContentSpecifier Constructive;
  }
}
