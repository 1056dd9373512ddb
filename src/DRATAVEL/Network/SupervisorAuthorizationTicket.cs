namespace DRATAVEL.Network
{
    using DRATAVEL.Security;

    /// <summary>
    /// The [<see cref="SupervisorAuthorizationTicket"/>] class implements the
    /// supervisor authorization ticket supplied to internal supervisor system
    /// requests and utility response calls, where there is no user connection.
    /// </summary>
    internal class SupervisorAuthorizationTicket : IAuthorizationTicket
    {
        /// <summary>
        /// Always authenticated under the fixed supervisor name, with no key or session identifier.
        /// </summary>
        public bool IsAuthenticated => true;

        public string KeyIdentifier => null;

        public string SessionIdentifier => null;

        public string UserName => "supervisor";

        public string AuthenticationMethod => "SupervisorTicket";
    }
}
