/*
 * Query options for conversations. Skip and Top default to zero and IncludedDeleted to false,
 * while SearchArgument, Filtering and Ordering start null.
 */
using QUASADEX.Commands.Database.Parameters;

namespace QUASADEX.Interfaces.Conversation
{
  public class ConversationQueryParameters
  {
    public dynamic                         SearchArgument;
    public RecordSetFilteringParameters Filtering;
    public bool                         IncludedDeleted;
    public string                       Ordering;
    public int                          Skip;
    public int                          Top;
  }
}
