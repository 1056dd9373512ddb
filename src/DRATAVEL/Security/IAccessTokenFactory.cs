using System.Threading.Tasks;

namespace DRATAVEL.Security
{
    /// <summary>
    /// Supplies the access token a client sends with its requests.
    /// </summary>
    public interface IAccessTokenFactory
    {
        Task<string> GetToken();
    }
}
