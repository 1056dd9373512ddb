namespace DRATAVEL.Security
{
    /// <summary>
    /// The identity a request runs under.
    /// </summary>
    public interface IAuthorizationTicket
    {
        bool IsAuthenticated { get; }

        string AuthenticationMethod { get; }

        string KeyIdentifier { get; }

        string SessionIdentifier { get; }

        string UserName { get; }
    }
}
