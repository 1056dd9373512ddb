/*
 * Settings for opening a workspace. CreateIf and NoWait default to false, and every reference
 * field, including Template, starts null.
 */
using QUASADEX.Commands.Catalog;

namespace QUASADEX.Interfaces
{
  public class WorkspaceOpenParameters
  {
    public byte[]           Anchor;
    public IPrincipalHandle Actor;
    public ICubeStorage     Catalog;
    public dynamic           Protection;
    public bool             CreateIf;
    public bool             NoWait;
    public dynamic          Template;  // must be a workspace template
  }
}
