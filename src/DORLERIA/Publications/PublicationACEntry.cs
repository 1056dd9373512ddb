namespace DORLERIA.Publications
{
    /// <summary>
    /// One user's permission on a publication.
    /// </summary>
    public class PublicationACEntry
    {
        public string UPN { get; }

        public PublicationPermission Permission { get; }

        public PublicationACEntry(string upn, PublicationPermission permission)
        {
            UPN = upn;
            Permission = permission;
        }
    }
}
