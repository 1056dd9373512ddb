using Security;
using Security.Interfaces;

namespace Security.Interfaces
{
   /// <summary>
   ///  Defines the interface of objects that are emitted after an successful informing protocol
   ///  client operation.
   /// </summary>

   public interface IECAProtocolClient : IECAProtocolTerminal
   {
      /// <summary>
      ///  Specifies the name of the principal, or <b>subscriber</b>, served by this protocol
      ///  client.
      /// </summary>

      string NameRequested
      {
	 get;
	 set;
      }

      /// <summary>
      ///  Value of the credential provided as input to the informing protocol client instance
      ///  on this authentication attempt.
      /// </summary>

      byte []OriginalCredential
      {
	 get;
	 set;
      }

      /// <summary>
      /// Identification of the service the ticket is requested for, set by the client before the
      /// attempt.
      /// </summary>
      string ServiceIdentification
      {
	 get;
	 set;
      }

      /// <summary>
      /// Read-only at the client; the ticket payload is supplied by the server, unlike the name,
      /// credential and service identification the client sets.
      /// </summary>
      byte []TicketPayload
      {
	 get;
      }
   }
}
