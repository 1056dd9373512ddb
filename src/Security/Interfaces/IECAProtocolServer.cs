using Security;
using Security.Configuration;
using System.Linq;

namespace Security.Interfaces
{
   /// <summary>
   ///  Defines the interface of objects that are emitted after an successful informing protocol
   ///  server operation.
   /// </summary>

   public interface IECAProtocolServer : IECAProtocolTerminal
   {
      /// <summary>
      ///  Indicates that the informing protocol protector shall enforce the delivery of the requested
      ///  subscriber name.
      /// </summary>

      bool EnableNameRequested
      {
	 // When set, the protector enforces that the subscriber delivers a requested name; the name
	 // itself stays read-only here.
	 get;
	 set;
      }

      /// <summary>
      ///  Name of the subscriber originally input to the informing protocol server protector.
      /// </summary>

      string NameRequested
      {
	 get;
      }

      /// <summary>
      /// Service identification received from the client; read-only, as the server only reports
      /// what was requested.
      /// </summary>
      string ServiceIdentification
      {
	 get;
      }

      /// <summary>
      ///  Value of the credential originally etered for the latest authentication ticket that was
      ///  successfully issued by this informing protocol server instance.
      /// </summary>

      byte []OriginalCredential
      {
	 // Holds the credential of the latest ticket successfully issued, so it may differ from the
	 // credential of a later failed attempt.
	 get;
      }

      /// <summary>
      ///  Contextual value of the resource hosted by this service.
      /// </summary>
      /// <remarks>
      ///  While the originating application could request services from this application service
      ///  using its service identification, the referring context could optionally hint at
      ///  context aspects within the service identification. Should a designated path, URI or
      ///  other value, have been provided to by a client application on this attempt to message
      ///  the application service, then this value will hold the value of that expressed 
      /// </remarks>

      byte []TicketPayload
      {
	 // Settable at the server, unlike the other request values, because the server supplies the
	 // payload the client later reads.
	 get;
	 set;
      }
   }
}
