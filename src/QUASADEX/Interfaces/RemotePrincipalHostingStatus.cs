/*
 * Holds one flag, IsValidName, false until set.
 */
namespace QUASADEX.Interfaces
{
  public class RemotePrincipalHostingStatus
  {
    public bool IsValidName;
  }
}
