namespace DRATAVEL.Data
{
    /// <summary>
    /// Status record of one endpoint the repository is reachable at.
    /// </summary>
    public class RepositoryEndpointInfo
    {
        public string Location;
    }
}
