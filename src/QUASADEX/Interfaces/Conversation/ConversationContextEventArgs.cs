/*
 * Event data holding two dynamic values set once by the constructor; the setters are private, so
 * handlers only read them.
 */
using System;

namespace QUASADEX.Interfaces.Conversation
{
  public class ConversationContextEventArgs
    : EventArgs
  {
    public dynamic Affected { get; private set; }

    public dynamic UseCase { get; private set; }

    public ConversationContextEventArgs( dynamic affected, dynamic usecase )
    {
      Affected = affected;
      UseCase = usecase;
    }
  }
}
