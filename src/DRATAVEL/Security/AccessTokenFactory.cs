namespace DRATAVEL.Security
{
    /// <summary>
    /// A simple delegate that provides an access token.
    /// </summary>
    /// <returns>
    /// A task that will return a string containing an access token.
    /// </returns>
    public delegate System.Threading.Tasks.Task<string> AccessTokenFactory();
}
