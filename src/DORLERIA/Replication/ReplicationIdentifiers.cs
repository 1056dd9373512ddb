namespace DORLERIA.Replication
{
    /// <summary>
    /// Content type strings that tag stored resources. Renaming any value stops content already
    /// written under it from matching.
    /// </summary>
    public static class ReplicationIdentifiers
    {
        /// <summary>
        /// Defines the content type identifier of replication manifest resource.
        /// </summary>
        public const string ManifestContentType = "x-application/aonrpl-4271-07-01";
        public const string ChangeSetContentType = "x-application/aonrpl-4271-07-03";
        /// <summary>
        /// Defines the content type identifier of publication resource.
        /// </summary>
        public const string PublicationContentType = "x-application/pub-4381-20-02";
        /// <summary>
        /// Differs from PublicationContentType only in its last segment.
        /// </summary>
        public const string UserManifestContentType = "x-application/pub-4381-20-01";
        public const string AccessControlContentType = "x-application/colsec-4394-10-01";
        /// <summary>
        /// Defines the content type identifier of repository manifest resource.
        /// </summary>
        public const string RepositoryManifestContentType = "x-application/pub-4504-17-repository";
        /// <summary>
        /// GetManifestRepositoryContentType selects this for UserMessage; other kinds except
        /// Repository get PublicationContentType.
        /// </summary>
        public const string UserMessageContentType = "x-application/message-4530-05";
        /// <summary>
        /// Defines the content type identifier of repository certificates resource.
        /// </summary>
        public const string GroupCertificateContentType = "quasadex/group-cert-4535-09";
        public const string GroupQuorumContentType = "quasadex/group-quorum-4538-05";
    }
}
