/*
 * Settings for opening a conversation. CreateIf defaults to false, and the references start null.
 */
using QUASADEX.Commands.Catalog;

namespace QUASADEX.Interfaces.Conversation
{
  public class ConversationOpenParameters
  {
    public ICubeStorage     Catalog;
    public IPrincipalHandle Actor;
    public byte[]           Anchor;
    public bool             CreateIf;
  }
}
