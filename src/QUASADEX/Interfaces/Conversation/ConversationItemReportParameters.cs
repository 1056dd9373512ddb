/*
 * Carries one flag, NoWait, false by default, for conversation item reports.
 */
namespace QUASADEX.Interfaces.Conversation
{
  public class ConversationItemReportParameters
  {
    public bool NoWait;
  }
}
