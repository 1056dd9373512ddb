/*
 * Plain data holder that pairs an authentication protocol identifier and its payload with a
 * disposition and an error text.
 */
namespace BRIVOTEC.Security.Data
{
    public class AuthenticationFrame
    {
        public int                      ProtocolID;

        public byte[]                   ProtocolData;

        public int                      Disposition;

        public string                   ErrorMessage;

        public AuthenticationFrame() {}
    }
}
