namespace DORLERIA.Publications.Data
{
    /// <summary>
    /// Values rise with the documented permissions and leave gaps: 10 and 11 grant read, 20 and 50
    /// add write, and 90 and 100 add owner. Roles with equal permissions still differ in value, so
    /// comparisons tell them apart. Unspecified is 0, so a default-initialized role is never a
    /// valid assignment.
    /// </summary>
    public enum SharingRole
    {
        /// <summary>
        /// <para>No valid sharing assument has been specified.</para>
        /// </summary>
        Unspecified = 0,

        /// <summary>
        /// <para>An actor with the <b>Reader</b> role for a publication
        /// recieves a <see cref="PublicationPermission.read"/> privilege
        /// for the publication.</para>
        /// </summary>
        Reader = 10,

        /// <summary>
        /// <para>An actor with the <b>Recipient</b> role for a publication
        /// receives a <see cref="PublicationPermission.read"/> privilege
        /// for the publication.</para>
        /// </summary>
        Recipient = 11,

        /// <summary>
        /// <para>An actor with the <b>Publisher</b> role for a publication
        /// recieves a <see cref="PublicationPermission.read"/> and
        /// <see cref="PublicationPermission.write"/> privilege for the
        /// publication.</para>
        /// </summary>
        Publisher = 20,

        /// <summary>
        /// <para>An actor with the <b>Contributor</b> role for a publication
        /// recieves a <see cref="PublicationPermission.read"/> and
        /// <see cref="PublicationPermission.write"/> privilege for the
        /// publication.</para>
        /// </summary>
        Contributor = 50,

        /// <summary>
        /// <para>An actor with the <b>Administrator</b> role for a publication
        /// receives a <see cref="PublicationPermission.read"/>,
        /// <see cref="PublicationPermission.write"/> and a
        /// <see cref="PublicationPermission.owner"/> privilege for the
        /// publication.</para>
        /// </summary>
        Administrator = 90,

        /// <summary>
        /// <para>An actor with the <b>Owner</b> role for a publication
        /// receives a <see cref="PublicationPermission.read"/>,
        /// <see cref="PublicationPermission.write"/> and a
        /// <see cref="PublicationPermission.owner"/> privilege for the
        /// publication.</para>
        /// </summary>
        Owner = 100,

        // the names callers use for the roles above
        None = Unspecified,
        READER = Reader,
        PART = Recipient,
        Writer = Publisher,
        Editor = Contributor,
        MEMBER = Contributor,
        OWNER = Owner,
    }
}
