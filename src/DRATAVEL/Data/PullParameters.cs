namespace DRATAVEL.Data
{
    /// <summary>
    /// PULL request: the entity to replicate ("kind:key") and the destination URI.
    /// </summary>
    public class PullParameters
    {
        public string Entity;

        public string Destination;
    }
}
