/*
 * Settable holder implementing IAuthorizationTicket: authentication state and method, key
 * identifier, origin, session identifier and user name.
 */
namespace DRATAVEL.Security
{
    public class AuthorizationTicket : IAuthorizationTicket
    {
        public bool IsAuthenticated { get; set; }

        public string AuthenticationMethod { get; set; }

        public string KeyIdentifier { get; set; }

        public string Origin { get; set; }

        public string SessionIdentifier { get; set; }

        public string UserName { get; set; }
    }
}
