/*
 * Holds the message, channel and publication tables together in one DataSet under a fixed name,
 * each also exposed through a typed property.
 */
using System.Data;

using DORLERIA.Messages.Tables;

namespace DORLERIA.Messages
{
  public class MessageDataSet : DataSet
  {
    public MessageTable Messages { get; }
    public ChannelTable Channels { get; }
    public PublicationTable Publications { get; }

    public MessageDataSet()
      : base("AONMDS4620")
    {
      this.Tables.Add((Messages=new MessageTable()));
      this.Tables.Add((Channels=new ChannelTable()));
      this.Tables.Add((Publications=new PublicationTable()));
    }
  }
}
