/*
 * Gives the principal handle a group membership: the explicit IPrincipalGroupMembership.MemberOf
 * property returns a lazily built sequence that yields two fixed identity references, "public"
 * then "anonymous", whatever the principal's state.
 */
using System.Collections.Generic;

using Security.Interfaces.Principals;

using QUASADEX.Extensions;
using QUASADEX.Commands.Identity;
using QUASADEX.Interfaces;

namespace QUASADEX.Security.Principals
{
    public abstract class PrincipalHandle027GroupMembership : PrincipalHandle026Services, IPrincipalGroupMembership
    {
        public PrincipalHandle027GroupMembership(IExecutionTarget target) : base(target)
        {}

        IEnumerable<IIdentityReference> IPrincipalGroupMembership.MemberOf
        {
            get { return GetMemberOfReferences(); }
        }

        /// <summary>
        /// As an iterator, this builds new IdentityReference objects on each enumeration, so
        /// callers never share instances.
        /// </summary>
        private IEnumerable<IIdentityReference> GetMemberOfReferences()
        {
            yield return new IdentityReference
                {
                    QualifiedName = "public",
                };
            yield return new IdentityReference
                {
                    QualifiedName = "anonymous",
                };
        }
    }
}
