using Security.Interfaces;
using Security;

namespace Security.Interfaces
{
   /// <summary>
   ///  Encapsulates the structure of an operations which in indirectly affect client and
   ///  server informing protocol service protectors.
   /// </summary>

   public interface IECAProtocolTerminal : ISecurityProtocolTerminal
   {
      /// <summary>
      ///  Local informed principal.
      /// </summary>

      Security.ISecurityPrincipal Local
      {
	 // Read-only on both client and server terminals; the local principal is not replaced through
	 // this interface.
	 get;
      }

      /// <summary>
      ///  Principal of the remote peer.
      /// </summary>
      /// <remarks>
      ///  <para>
      ///   At the informing protocol server, a remote subscriber may request a ticket using
      ///   only a name or, additionally, an associated credential. If the subscriber has been
      ///   authenticated, the member will hold the updated principal.
      ///  </para>
      /// </remarks>

      Security.ISecurityPrincipal Remote
      {
	 // At the server this may change during the exchange: once the subscriber is authenticated it
	 // holds the updated principal.
	 get;
      }
   }
}
