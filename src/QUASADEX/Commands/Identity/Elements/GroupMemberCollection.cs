using QUASADEX.Attributes;
using QUASADEX.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QUASADEX.Commands.Identity.Elements
{
    /// <summary>
    /// Collection of group members
    /// </summary>
    [HtmlConverter("IdentityToHtmlConverter")]
    public class GroupMemberCollection : RecordSource<GroupMemberDescriptor>
    {
        /// <summary>
        /// Label of the group
        /// </summary>
        public string Label;

        /// <summary>
        /// Address of the catalog
        /// </summary>
        public string CatalogURI;

        /// <summary>
        /// Owner of the group
        /// </summary>
        public object Owner;

        /// <summary>
        /// Members of the group
        /// </summary>
        public List<GroupMemberDescriptor> Members;

        /// <summary>
        /// Gets the raw records from the source
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<object> GetRecords()
        {
            // Members is not initialized, so this returns null until a list is assigned.
            return Members;
        }
    }

    /// <summary>
    /// Describes a member of a group
    /// </summary>
    public class GroupMemberDescriptor
    {
        /// <summary>
        /// Identity of the member
        /// </summary>
        public IIdentityReference Identity;

        /// <summary>
        /// Kind of the member reference
        /// </summary>
        public GroupMemberReferenceKind Kind;

        /// <summary>
        /// Roles of the member
        /// </summary>
        public List<GroupMemberRole> Roles = new List<GroupMemberRole>();

        /// <summary>
        /// Adds a role to the member
        /// </summary>
        /// <param name="rolename">Name of the role</param>
        /// <returns></returns>
        public GroupMemberDescriptor WithRole(string rolename)
        {
            // The same role name can be added more than once, and a null name throws from the role
            // constructor.
            Roles.Add(new GroupMemberRole(rolename));
            return this;
        }
    }

    /// <summary>
    /// Role of a group member
    /// </summary>
    [HtmlConverter("IdentityToHtmlConverter")]
    public class GroupMemberRole
    {
        /// <summary>
        /// Name of the role
        /// </summary>
        public string RoleName;

        /// <summary>
        /// Constructs a role with the given name
        /// </summary>
        /// <param name="rolename">Name of the role</param>
        public GroupMemberRole(string rolename)
        {
            // A null name throws here, while an empty string is accepted.
            RoleName = rolename ?? throw new ArgumentNullException();
        }
    }
}
